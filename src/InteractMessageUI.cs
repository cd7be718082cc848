/*
 * Shows one interaction message in a text field and clears it through a 0.1 s timer that every
 * ShowMessage call restarts, so a message stays visible only while callers keep sending it.
 */
using UnityEngine;
using TMPro;
using CyviRa.Utilities;


public class InteractMessageUI : MonoBehaviour
{
    public static InteractMessageUI Instance => _instance;
    private static InteractMessageUI _instance;
    private Timer _messageTime = new Timer(0.1f);

    [SerializeField] private TextMeshProUGUI _messageText;

    private void Awake()
    {
        _instance = this;
        _messageTime.Reset();
    }

    public void ShowMessage(string message)
    {
        _messageText.text = message;
        _messageTime.Reset();
    }

    private void LateUpdate()
    {
        if (_messageTime.Running && _messageTime.Tick())
        {
            _messageText.text = "";
        }
    }
}
