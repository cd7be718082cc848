// Stand-in for UnityEngine's rendering types (Unity can't be had here): nothing is drawn; cameras do
// their projection math for real and the rest keep the values set.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum CursorLockMode { None, Locked, Confined }

    public class Camera : Behaviour
    {
        [SerializeField] private float _fieldOfView = 60f;
        [SerializeField] private bool _orthographic;
        [SerializeField] private float _orthographicSize = 5f;
        [SerializeField] private float _nearClipPlane = 0.3f;
        [SerializeField] private int _cullingMask = -1;
        [SerializeField] private RenderTexture _targetTexture;

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public bool orthographic { get => _orthographic; set => _orthographic = value; }
        public float orthographicSize { get => _orthographicSize; set => _orthographicSize = value; }
        public int cullingMask { get => _cullingMask; set => _cullingMask = value; }
        public RenderTexture targetTexture { get => _targetTexture; set => _targetTexture = value; }
        /// <summary>
        /// This is only stored and nothing in this stub reads it, whereas in Unity it changes how
        /// the camera renders.
        /// </summary>
        public bool forceIntoRenderTexture { get; set; }
        /// <summary>
        /// Unity also scales these by the camera's viewport rect; this stub has no rect, so a
        /// camera always covers the whole target texture or screen.
        /// </summary>
        public int pixelWidth => _targetTexture != null ? _targetTexture.width : Screen.width;
        public int pixelHeight => _targetTexture != null ? _targetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        // Draws nothing; sends OnPreRender and OnPostRender to the scripts on the camera as a render does.
        public void Render()
        {
            SendToScripts("OnPreRender");
            SendToScripts("OnPostRender");
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, _nearClipPlane));
            Vector3 direction = _orthographic ? transform.forward : (near - transform.position).normalized;
            return new Ray(near, direction);
        }

        // position.z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float x = position.x / pixelWidth * 2f - 1f;
            float y = position.y / pixelHeight * 2f - 1f;
            float halfHeight = HalfHeight(position.z);
            Vector3 local = new Vector3(x * halfHeight * aspect, y * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        // The returned z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeight(local.z);
            float x = local.x / (halfHeight * aspect);
            float y = local.y / halfHeight;
            return new Vector3((x + 1f) * 0.5f * pixelWidth, (y + 1f) * 0.5f * pixelHeight, local.z);
        }

        // Half the height of the view at a distance.
        private float HalfHeight(float distance)
        {
            return _orthographic ? _orthographicSize : distance * Mathf.Tan(_fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        private void SendToScripts(string message)
        {
            foreach (MonoBehaviour script in GetComponents<MonoBehaviour>())
            {
                if (!script.isActiveAndEnabled)
                {
                    continue;
                }
                for (Type type = script.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                        BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (method != null)
                    {
                        method.Invoke(script, null);
                        break;
                    }
                }
            }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private Material[] _materials = new Material[0];
        // Whether _materials already holds this renderer's own copies (made by material/materials).
        private bool _instanced;

        public bool enabled { get => _enabled; set => _enabled = value; }

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                if (_materials.Length == 0)
                {
                    _materials = new Material[1];
                }
                _materials[0] = value;
                _instanced = false;
            }
        }

        // A copy of the array, as in Unity.
        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set
            {
                _materials = (Material[])value.Clone();
                _instanced = false;
            }
        }

        public Material material
        {
            get => materials.Length > 0 ? _materials[0] : null;
            set => sharedMaterial = value;
        }

        // The first read copies every shared material for this renderer.
        public Material[] materials
        {
            get
            {
                if (!_instanced)
                {
                    for (int i = 0; i < _materials.Length; i++)
                    {
                        if (_materials[i] != null)
                        {
                            _materials[i] = new Material(_materials[i]) { name = _materials[i].name + " (Instance)" };
                        }
                    }
                    _instanced = true;
                }
                return (Material[])_materials.Clone();
            }
            set => sharedMaterials = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        private Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            _colors = new Dictionary<string, Color>(source._colors);
            _textures = new Dictionary<string, Texture>(source._textures);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        // A colour never set reads white (the usual tint of a material).
        public Color GetColor(string name) => _colors.TryGetValue(name, out Color c) ? c : Color.white;
        public void SetColor(string name, Color value) => _colors[name] = value;
        public Texture GetTexture(string name) => _textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetTexture(string name, Texture value) => _textures[name] = value;
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class RenderTexture : Texture
    {
        public RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        /// <summary>
        /// This allocates nothing and always reports success; Unity's Create makes the texture's
        /// GPU resource and can fail.
        /// </summary>
        public bool Create() => true;
    }

    public class Sprite : Object
    {
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public static class Graphics
    {
        // Draws nothing (no renderer here).
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }

    public static class RenderSettings
    {
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            // No file is written and superSize is ignored, whereas Unity saves a PNG at that path.
            Debug.Log("Screenshot not taken (no renderer here): " + filename);
        }
    }

    // Network ping: no network here; its time is 0 ms.
    public sealed class Ping
    {
        public int time => 0;
    }
}
