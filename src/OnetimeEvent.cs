/*
 * Fires one event the first time a given id starts and another event on every later start, storing
 * a flag for that id in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Triggers events based on first ever load or subsequent times.
/// </summary>
public class OnetimeEvent : MonoBehaviour
{
    [SerializeField] private int _id;
    [SerializeField] private UnityEvent _onFirstTime;
    [SerializeField] private UnityEvent _onSubsequentTimes;

    private const string _key = "OneTime_";

    private void Start()
    {
        // The key is the prefix plus the id, so components that share an id also share one flag.
        if (PlayerPrefs.GetInt(_key + _id.ToString(), 0) == 0)
        {
            _onFirstTime.Invoke();
        }
        else
        {
            _onSubsequentTimes.Invoke();
        }

        PlayerPrefs.SetInt(_key + _id.ToString(), 1);
    }

}
