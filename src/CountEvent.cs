/*
 * Counts calls up and down and raises _onCountComplete when the count reaches exactly _total.
 */
using UnityEngine;

public class CountEvent : MonoBehaviour
{
    private int _currentCount;
    [SerializeField]
    private int _total = 1;
    [SerializeField]
    private UnityEngine.Events.UnityEvent _onCountComplete;

    public void CountUp()
    {
        _currentCount++;
        // Equality, not >=, so counting past _total fires once; it fires again only when the count
        // climbs back to _total.
        if (_currentCount == _total)
        {
            _onCountComplete.Invoke();
        }
    }
    public void CountDown()
    {
        _currentCount--;
    }
    public void ResetCount()
    {
        _currentCount = 0;
    }
}
