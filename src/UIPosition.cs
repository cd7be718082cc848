using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls the position of a UI element using this.
/// </summary>
public class UIPosition : MonoBehaviour
{
    [SerializeField] private float _speed = 5;
    [SerializeField] private Vector2 _startPosition;
    [SerializeField] private Vector2 _targetPosition = Vector2.left;

    private RectTransform _rect;

    private void Awake()
    {
        _rect = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Moves element towards either <see cref="_targetPosition"/> or <see cref="_startPosition"/> by <see cref="_speed"/> units per second.
    /// </summary>
    public void Move(bool toTarget)
    {
        StopAllCoroutines();

        // Starting a new move stops any move still running, so the newest call wins.
        StartCoroutine(moveRoutine(toTarget ? _targetPosition : _startPosition));
    }

    /// <summary>
    /// Moves element to target position by <see cref="_speed"/> units per second.
    /// </summary>
    private IEnumerator moveRoutine(Vector2 to)
    {
        // The loop ends within about 0.32 units of the target, since 0.32 squared is about 0.1,
        // and then snaps exactly.
        while ((_rect.anchoredPosition - to).sqrMagnitude > 0.1f)
        {
            // Unscaled time keeps the slide moving while Time.timeScale is zero, such as in a
            // pause menu.
            _rect.anchoredPosition = Vector2.MoveTowards(_rect.anchoredPosition, to, _speed * Time.unscaledDeltaTime);
            yield return null;
        }

        _rect.anchoredPosition = to;
    }
}
