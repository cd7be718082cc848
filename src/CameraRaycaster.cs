/*
 * Turns a mouse click on a textured plane into a click inside a second camera's view. Trigger
 * casts a ray from the task camera through the cursor onto _plane. It converts the hit's texture
 * coordinate into a pixel position of _camera and casts a second ray from there into that camera's
 * scene. Colliders hit on _layer, filtered by tag when _tagFilter is set, are reported through
 * _onHit, and _onClick receives the first ray's origin. Start must run before Trigger because it
 * sizes the hit buffer.
 */
using UnityEngine;

public class CameraRaycaster : MonoBehaviour {
    [SerializeField]
    private Collider _plane;
    [SerializeField]
    private Camera _camera;
    [SerializeField]
    private LayerMask _layer = 1;
    [SerializeField]
    private string _tagFilter;
    [SerializeField]
    private int _maxHits = 1;
    [SerializeField]
    private CustomUnityEvents.gameObjectEvent _onHit;

    [SerializeField]
    private CustomUnityEvents.vector3Event _onClick;

    /// <summary>
    /// Filled by RaycastNonAlloc; its length, set from _maxHits, caps how many hits one Trigger can
    /// report.
    /// </summary>
    private RaycastHit[] _collisionHits;

    void Start () {
        _collisionHits = new RaycastHit[_maxHits];
	}
	
	public void Trigger () {
        var ray = TasksManager.Instance.TaskCamera.ScreenPointToRay(Input.mousePosition);
        Debug.DrawRay(ray.origin, ray.direction * 10, Color.green, 2f);
        // Raised whether or not the plane is hit.
        _onClick.Invoke(ray.origin);
	    // textureCoord is only filled for mesh colliders, so the mapping below needs _plane to be
	    // a MeshCollider.
	    if (_plane.Raycast(ray, out RaycastHit hitInfo, 10f)) {
		    var texCoord = hitInfo.textureCoord;
			// Texture coordinates are scaled to pixels: UV (0.5, 0.25) on an 800x600 camera gives
			// pixel (400, 150).
			var newRay = _camera.ScreenPointToRay(new Vector2(texCoord.x * _camera.pixelWidth, texCoord.y * _camera.pixelHeight));
			Debug.DrawRay(newRay.origin, newRay.direction * 1000f, Color.red, 2f);

            // Values of 1 or less take the single-ray branch.
            if (_maxHits > 1)
            {
                // Results are unordered and cut off at the buffer length; each one that passes the
                // tag filter raises _onHit.
                var hitCount = Physics.RaycastNonAlloc(newRay, _collisionHits, 1000f, _layer);
                for (int i = 0; i < hitCount; i++)
                {
                    if (string.IsNullOrEmpty(_tagFilter) || _collisionHits[i].collider.CompareTag(_tagFilter))
                    {
                        _onHit.Invoke(_collisionHits[i].collider.gameObject);
                    }
                }
            }
            else
            {
                // Only the nearest collider is considered, so if it fails the tag filter nothing
                // is reported, even when a matching collider lies behind it.
                if (Physics.Raycast(newRay, out RaycastHit hit, 1000f, _layer))
                {
                    if (!string.IsNullOrEmpty(_tagFilter))
                    {
                        if (!hit.collider.CompareTag(_tagFilter))
                        {
                            return;
                        }
                    }

                    _onHit.Invoke(hit.collider.gameObject);
                }
            }
        }
    }
}
