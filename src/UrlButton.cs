/*
 * Opens the serialized address through Application.OpenURL when the Button on the same object is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class UrlButton : MonoBehaviour
{
    [SerializeField] string _url = "https://";
    private Button _button;
    private void Awake()
    {
        _button = GetComponent<Button>();
        _button.onClick.AddListener(OpenUrl);
    }

    public void OpenUrl()
    {
        Application.OpenURL(_url);
    }
}
