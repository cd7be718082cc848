using CyviRa.Settings;
using Opsive.UltimateCharacterController.Camera;
using UnityEngine;

/// <summary>
/// On an avatar: its colour, its hat and, for the local player, hiding it from a first-person
/// camera.
/// </summary>
public class PlayerSkinner : MonoBehaviour
{
    [SerializeField] private Renderer[] _renderers = new Renderer[0];
    // Hat n of the shop numbering (0 = no hat) is _hats[n - 1].
    [SerializeField] private GameObject[] _hats = new GameObject[0];

    // Cleared on bots before RegisterCameraEvents can run.
    public bool AddCameraEvents = true;

    private bool _customized;
    private CameraController _camera;
    private bool _firstPerson;

    private void Start()
    {
        // A preview nobody customized shows the saved skin.
        if (!_customized) Refresh();
    }

    public void Refresh()
    {
        Customize(EasySettingsProvider<ShopSettings>.Instance.LoadPlayerColor(), EasySettingsProvider<ShopSettings>.Instance.LoadPlayerHat());
    }

    /// <summary>
    /// Previews a hat with the saved colour.
    /// </summary>
    public void Refresh(int hat)
    {
        Customize(EasySettingsProvider<ShopSettings>.Instance.LoadPlayerColor(), hat);
    }

    public void Customize(int color, int hat)
    {
        _customized = true;
        Color c = EasySettingsProvider<MainSettings>.Instance.PlayerColors[color];
        for (int i = 0; i < _renderers.Length; i++)
        {
            _renderers[i].material.color = c;
        }
        foreach (PlayerSkinEvent skinEvent in GetComponentsInChildren<PlayerSkinEvent>(true))
        {
            skinEvent.SetColor(color);
        }
        for (int i = 0; i < _hats.Length; i++)
        {
            _hats[i].SetActive(i == hat - 1);
        }
    }

    public void SetMaterial(Material material)
    {
        for (int i = 0; i < _renderers.Length; i++)
        {
            _renderers[i].sharedMaterial = material;
        }
    }

    /// <summary>
    /// Follows the scene camera: the avatar's renderers are off while it looks in first person.
    /// </summary>
    public void RegisterCameraEvents()
    {
        if (!AddCameraEvents) return;

        _camera = FindObjectOfType<CameraController>();
    }

    private void LateUpdate()
    {
        if (!_camera || _camera.ActiveViewType.FirstPersonPerspective == _firstPerson) return;

        _firstPerson = _camera.ActiveViewType.FirstPersonPerspective;
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.enabled = !_firstPerson;
        }
    }
}
