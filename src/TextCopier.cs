/*
 * Copies _original's text into _target one frame after this component is enabled, and again
 * whenever Copy is called.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class TextCopier : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _original;
    [SerializeField]
    private TextMeshProUGUI _target;

    private void OnEnable()
    {
        StartCoroutine(delayCopy());
    }

    private IEnumerator delayCopy()
    {
        yield return null;
        Copy(_original.text);
    }


    public void Copy(string text)
    {
        _target.text = _original.text;
    }
}
