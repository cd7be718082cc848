/*
 * A confirmation panel that is hidden on Awake and shown by TryExit. It quits the application only
 * when ConfirmExit is called. The static Instance is set in Awake, so the last object to wake is
 * the one used.
 */
using ControlFreak2;
using UnityEngine;

public class ExitConfirmationWindow : MonoBehaviour
{
    public static ExitConfirmationWindow Instance { get { return _instance; } }
    private static ExitConfirmationWindow _instance;

    [SerializeField] private GameObject _container;

    private void Awake()
    {
        _instance = this;
        _container.SetActive(false);
    }

    public void TryExit()
    {
        _container.SetActive(true);
    }

    public void CancelExit()
    {
        _container.SetActive(false);
    }

    public void ConfirmExit()
    {
        Application.Quit();
    }
}
