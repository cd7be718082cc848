/*
 * Keeps one persistent pop-up that shows a message with an OK button, plus a Cancel button when a
 * cancel action is given. Callers reach it through Instance. Pressing either button hides the
 * pop-up, clears both stored actions and runs only the action that matches the button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class MessagesManager : MonoBehaviour
{
    private static MessagesManager _instance;

    [SerializeField]
    private GameObject _messageContainer = null;
    [SerializeField]
    private TextMeshProUGUI _messageText = null;
    [SerializeField]
    private Button _okButton = null;
    [SerializeField]
    private Button _cancelButton = null;

    private Action _onAccept = null;
    private Action _onCancel = null;

    public static MessagesManager Instance { get { return _instance; } }

    private void Awake()
    {
        // A later copy, for example one placed in another scene, destroys itself so that Instance
        // always refers to the first one.
        if (_instance)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);

            // The button listeners are wired once, and only on the instance that is kept.
            _okButton.onClick.AddListener(OnAccept);
            _cancelButton.onClick.AddListener(OnCancel);

            _messageContainer.SetActive(false);
        }
    }

    public void ShowMessage(string message)
    {
        ShowMessage(message, null, null);
    }

    public void ShowMessage(string message, Action onAccept)
    {
        ShowMessage(message, onAccept, null);
    }

    /// <summary>
    /// A new message replaces any pending actions, so the callbacks of an earlier unanswered
    /// message are dropped.
    /// </summary>
    public void ShowMessage(string message, Action onAccept, Action onCancel)
    {
        _messageContainer.SetActive(true);
        _messageText.text = message;

        _onAccept = onAccept;
        _onCancel = onCancel;

        // Cancel shows only when an onCancel action was passed; a null onAccept still lets OK
        // close the pop-up.
        _cancelButton.gameObject.SetActive(_onCancel != null);
    }

    private void OnAccept()
    {
        // Both callbacks are cleared and the pop-up hidden before the callback runs, so a later
        // message never fires a stale action and one the callback shows stays up.
        Action onAccept = _onAccept;

        _onAccept = null;
        _onCancel = null;

        _messageContainer.SetActive(false);
        onAccept?.Invoke();
    }

    private void OnCancel()
    {
        // Mirrors OnAccept: the action is copied out before the fields are cleared, so it can
        // still run afterwards.
        Action onCancel = _onCancel;

        _onAccept = null;
        _onCancel = null;

        _messageContainer.SetActive(false);
        onCancel?.Invoke();
    }
}
