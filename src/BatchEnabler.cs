/*
 * Sets every listed GameObject active or inactive, and every listed Behaviour enabled or disabled,
 * from one bool.
 */
using UnityEngine;

public class BatchEnabler : MonoBehaviour
{
    [SerializeField]
    GameObject[] _gameObjects;
    [SerializeField]
    Behaviour[] _components;

    public void Enable(bool enable)
    {
        // A null object list is skipped.
        if (_gameObjects != null)
        for (int i = 0; i < _gameObjects.Length; i++)
        {
            _gameObjects[i].SetActive(enable);
        }

        for (int i = 0; i < _components.Length; i++)
        {
            _components[i].enabled = enable;
        }
    }
}
