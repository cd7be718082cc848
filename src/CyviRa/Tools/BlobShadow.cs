/*
 * Keeps a shadow object on the ground below its parent. While enabled it is registered with
 * UpdateManager. On timer ticks it raycasts down from just above the parent and moves itself to
 * the hit point, raised by a small offset.
 */
using UnityEngine;

namespace CyviRa.Tools
{
    public class BlobShadow : MonoBehaviour, IUpdateable
    {
        [SerializeField]
        Utilities.Timer _updateRate= new Utilities.Timer(0.1f);
        [SerializeField]
        LayerMask _groundLayer = 1;
        [SerializeField]
        float _maxCheckDistance =1;
        [SerializeField]
        float _offset=0.1f;
        [SerializeField]
        float _parentOffset=0.5f;

        Transform _parent;

        private void OnEnable()
        {
            _parent = transform.parent;
            UpdateManager.Instance?.AddUpdateable(this, true);
            _updateRate.ResetRandom();
        }

        private void OnDisable()
        {
            UpdateManager.Instance?.RemoveUpdateable(this);
        }

        public void ManagedUpdate()
        {
            if(_updateRate.Tick(true))
            if (Physics.Raycast(_parent.position + Vector3.up * _parentOffset,Vector3.down,out RaycastHit hit,_maxCheckDistance,_groundLayer))
            {
                transform.position = hit.point + Vector3.up * _offset;
            }
        }

        public void ManagedFixedUpdate()
        {
            
        }
    }
}
