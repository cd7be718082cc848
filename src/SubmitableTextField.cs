/*
 * Re-raises the submit event of this object's TMP input field as a serialized string event, so
 * handlers wired in the inspector receive the submitted text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class SubmitableTextField : MonoBehaviour
{
    [SerializeField] private stringEvent _onSubmit;
    private TMP_InputField _input;

    private void Awake()
    {
        _input = GetComponent<TMP_InputField>();
        _input.onSubmit.AddListener(OnSubmit);
    }

    private void OnSubmit(string text)
    {
        _onSubmit.Invoke(text);
    }

    [System.Serializable] public class stringEvent : UnityEvent<string>{}
}
