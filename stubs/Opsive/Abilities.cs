// Small working replacement for Opsive's character abilities (the library can't be had here), written from the project's calls.
using System;
using Opsive.UltimateCharacterController.Traits;
using UnityEngine;

namespace Opsive.UltimateCharacterController.Character.Abilities
{
    // A plain object held by its UltimateCharacterLocomotion (attached by the host through AddAbility).
    // InputKey, when set, lets the player's locomotion handler start it on key down
    // and stop it on the next press.
    [Serializable]
    public abstract class Ability
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private KeyCode _inputKey = KeyCode.None;

        [NonSerialized] protected UltimateCharacterLocomotion m_CharacterLocomotion;
        [NonSerialized] protected GameObject m_GameObject;
        [NonSerialized] private bool _active;

        public bool Enabled { get => _enabled; set => _enabled = value; }
        public KeyCode InputKey { get => _inputKey; set => _inputKey = value; }
        public bool IsActive => _active;

        internal void Initialize(UltimateCharacterLocomotion locomotion)
        {
            m_CharacterLocomotion = locomotion;
            m_GameObject = locomotion.gameObject;
            Awake();
        }

        // A fresh copy for another character (what the library's own serialization gives a clone).
        internal virtual Ability Copy()
        {
            Ability copy = (Ability)MemberwiseClone();
            copy._active = false;
            return copy;
        }

        internal void SetActive(bool active, bool force = false)
        {
            _active = active;
            if (active)
            {
                AbilityStarted();
            }
            else
            {
                AbilityStopped(force);
            }
        }

        public bool StartAbility() => m_CharacterLocomotion != null && m_CharacterLocomotion.TryStartAbility(this);

        public void StopAbility(bool force = false)
        {
            m_CharacterLocomotion?.TryStopAbility(this, force);
        }

        public virtual void Awake() { }
        public virtual bool CanStartAbility() => true;
        protected virtual void AbilityStarted() { }
        protected virtual void AbilityStopped(bool force) { }

        // Called by the locomotion each fixed step while the ability is active, before it moves.
        public virtual void Update() { }

        public virtual void OnTriggerEnter(Collider other) { }
        public virtual void OnTriggerExit(Collider other) { }

        // There is no animator here: the speed parameter has nothing to drive.
        protected void SetSpeedParameter(float value) { }
    }

    // Detects an object whose trigger the character enters (on its detect layers) and that ValidateObject
    // accepts; the ability can start only while one is detected.
    [Serializable]
    public abstract class DetectObjectAbilityBase : Ability
    {
        [SerializeField] private LayerMask _detectLayers = ~0;

        public GameObject DetectedObject { get; protected set; }

        public override bool CanStartAbility() => DetectedObject != null;

        internal override Ability Copy()
        {
            DetectObjectAbilityBase copy = (DetectObjectAbilityBase)base.Copy();
            copy.DetectedObject = null;
            return copy;
        }

        protected virtual bool ValidateObject(GameObject obj, RaycastHit? raycastHit)
        {
            return obj != null && (_detectLayers & (1 << obj.layer)) != 0;
        }

        public override void OnTriggerEnter(Collider other)
        {
            if ((_detectLayers & (1 << other.gameObject.layer)) != 0 && ValidateObject(other.gameObject, null))
            {
                DetectedObject = other.gameObject;
            }
        }

        public override void OnTriggerExit(Collider other)
        {
            if (other.gameObject == DetectedObject)
            {
                DetectedObject = null;
            }
        }
    }

    // Finds the IInteractableTarget whose trigger the character is in; started (F by default), it
    // interacts with it and stops.
    [Serializable]
    public class Interact : DetectObjectAbilityBase
    {
        [NonSerialized] private IInteractableTarget _target;

        public Interact()
        {
            InputKey = KeyCode.F;
        }

        protected override bool ValidateObject(GameObject obj, RaycastHit? raycastHit)
        {
            if (!base.ValidateObject(obj, raycastHit))
            {
                return false;
            }
            IInteractableTarget target = obj.GetComponentInParent<IInteractableTarget>();
            if (target == null || !target.CanInteract(m_GameObject))
            {
                return false;
            }
            _target = target;
            return true;
        }

        public override bool CanStartAbility()
        {
            return base.CanStartAbility() && _target != null && _target.CanInteract(m_GameObject);
        }

        protected override void AbilityStarted()
        {
            base.AbilityStarted();
            _target.Interact(m_GameObject);
            StopAbility();
        }

        public override void OnTriggerExit(Collider other)
        {
            base.OnTriggerExit(other);
            if (DetectedObject == null)
            {
                _target = null;
            }
        }
    }
}
