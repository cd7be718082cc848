// Small working replacement for Opsive's UltimateCharacterLocomotion (the library can't be had here), written from the project's calls.
using System;
using System.Collections.Generic;
using Opsive.UltimateCharacterController.Character.Abilities;
using Opsive.UltimateCharacterController.Character.MovementTypes;
using UnityEngine;

namespace Opsive.UltimateCharacterController.Character.MovementTypes
{
    // Only told apart by type: the project picks MovementTypes[0] (third person) or [1] (first person).
    [Serializable] public class MovementType { }
    [Serializable] public class ThirdPerson : MovementType { }
    [Serializable] public class FirstPerson : MovementType { }
}

namespace Opsive.UltimateCharacterController.Character
{
    // Moves its transform in FixedUpdate from the last Move input: x/z of MotorAcceleration are the
    // sideways/forward speeds in units per second at full input; yaw input is in degrees per second.
    // Holds the abilities (plain objects) and forwards its trigger messages to the enabled ones. Like the
    // library, it keeps its abilities itself rather than in engine-serialized fields: a copy made by
    // Instantiate finds its source's abilities by _abilitySet and takes copies of them on Awake.
    public class UltimateCharacterLocomotion : MonoBehaviour
    {
        private const string FreezeState = "DeathStart";
        private const float Gravity = 9.81f;
        private const float StepHeight = 0.5f;
        private static readonly RaycastHit[] _groundHits = new RaycastHit[16];
        private static readonly Dictionary<string, Ability[]> _abilitySets = new Dictionary<string, Ability[]>();

        [SerializeField] private Vector3 _motorAcceleration = new Vector3(4f, 0f, 4f);
        [SerializeField] private bool _useGravity = true;
        [SerializeField] private string _abilitySet;
        [SerializeField] private MovementType[] _movementTypes = { new ThirdPerson(), new FirstPerson() };

        private Ability[] _abilities = new Ability[0];
        private readonly HashSet<string> _states = new HashSet<string>();
        private MovementType _activeMovementType;
        private float _deltaYaw;
        private float _fallSpeed;
        private bool _awoken;

        public Vector3 MotorAcceleration { get => _motorAcceleration; set => _motorAcceleration = value; }
        public bool UseGravity { get => _useGravity; set => _useGravity = value; }
        public Vector3 Velocity { get; private set; }
        public Vector2 InputVector { get; set; }
        public Vector3 MotorThrottle { get; set; }
        public bool ManualMove { get; set; }
        public Ability[] Abilities => _abilities;
        public MovementType[] MovementTypes => _movementTypes;

        private void Awake()
        {
            _awoken = true;
            if (_abilitySet != null && _abilitySets.TryGetValue(_abilitySet, out Ability[] source) && source != _abilities)
            {
                _abilities = Array.ConvertAll(source, a => a.Copy());
                KeepAbilities();
            }
            foreach (Ability ability in _abilities)
            {
                ability.Initialize(this);
            }
        }

        // For the host (the library's editor does this): attaches an ability to this character.
        public void AddAbility(Ability ability)
        {
            Array.Resize(ref _abilities, _abilities.Length + 1);
            _abilities[_abilities.Length - 1] = ability;
            KeepAbilities();
            if (_awoken)
            {
                ability.Initialize(this);
            }
        }

        private void KeepAbilities()
        {
            _abilitySet = Guid.NewGuid().ToString();
            _abilitySets[_abilitySet] = _abilities;
        }

        public T GetAbility<T>() where T : Ability
        {
            foreach (Ability ability in _abilities)
            {
                if (ability is T found)
                {
                    return found;
                }
            }
            return null;
        }

        public bool TryStartAbility(Ability ability)
        {
            if (ability == null || !ability.Enabled || ability.IsActive || !ability.CanStartAbility())
            {
                return false;
            }
            ability.SetActive(true);
            return true;
        }

        public bool TryStopAbility(Ability ability, bool force = false)
        {
            if (ability == null || !ability.IsActive)
            {
                return false;
            }
            ability.SetActive(false, force);
            return true;
        }

        public void Move(float horizontalMovement, float forwardMovement, float deltaYawRotation)
        {
            InputVector = new Vector2(horizontalMovement, forwardMovement);
            _deltaYaw = deltaYawRotation;
        }

        public void SetPosition(Vector3 position, bool stopAllAbilities = true)
        {
            SetPositionAndRotation(position, transform.rotation, true, stopAllAbilities);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool snapAnimator = true, bool stopAllAbilities = true, bool resetVelocity = true)
        {
            if (stopAllAbilities)
            {
                foreach (Ability ability in _abilities)
                {
                    TryStopAbility(ability, true);
                }
            }
            transform.SetPositionAndRotation(position, rotation);
            if (resetVelocity)
            {
                Velocity = Vector3.zero;
                _fallSpeed = 0f;
            }
        }

        // Keeps the named states; "DeathStart" freezes the character's own movement while on.
        public void SetState(string stateName, bool active)
        {
            if (active)
            {
                _states.Add(stateName);
            }
            else
            {
                _states.Remove(stateName);
            }
        }

        /// <summary>
        /// The active movement type chosen here changes nothing in this stub, whose movement always
        /// comes from MotorAcceleration; in the library, the active movement type is what turns the
        /// input into motion.
        /// </summary>
        public void SetMovementType(Type type)
        {
            _activeMovementType = Array.Find(_movementTypes, m => m.GetType() == type) ?? _activeMovementType;
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            foreach (Ability ability in _abilities)
            {
                if (ability.IsActive)
                {
                    ability.Update();
                }
            }

            Vector3 start = transform.position;
            if (!_states.Contains(FreezeState))
            {
                if (_deltaYaw != 0f)
                {
                    transform.rotation = transform.rotation * Quaternion.Euler(0f, _deltaYaw * dt, 0f);
                }
                Vector2 input = Vector2.ClampMagnitude(InputVector, 1f);
                Vector3 local = new Vector3(input.x * _motorAcceleration.x, 0f, input.y * _motorAcceleration.z);
                MotorThrottle = transform.rotation * local * dt;
            }
            else
            {
                MotorThrottle = Vector3.zero;
            }

            // The step is applied with no check for colliders in the way, and only the ground
            // below is looked for. The library's motor detects horizontal collisions and stops at
            // walls.
            Vector3 position = start + MotorThrottle;
            if (_useGravity)
            {
                position.y = Fall(position, dt);
            }
            else
            {
                _fallSpeed = 0f;
            }
            transform.position = position;
            Velocity = (position - start) / dt;

            // Input is used once; the handler or the AI sends it again each frame.
            InputVector = Vector2.zero;
            _deltaYaw = 0f;
        }

        // Falls under gravity and lands on (or steps up onto) the ground found below.
        private float Fall(Vector3 position, float dt)
        {
            _fallSpeed += Gravity * dt;
            float y = position.y - _fallSpeed * dt;
            Ray ray = new Ray(position + Vector3.up * StepHeight, Vector3.down);
            int count = Physics.RaycastNonAlloc(ray, _groundHits, 1000f, ~0, QueryTriggerInteraction.Ignore);
            float ground = float.NegativeInfinity;
            for (int i = 0; i < count; i++)
            {
                Collider hit = _groundHits[i].collider;
                if (hit.GetComponentInParent<UltimateCharacterLocomotion>() != this && _groundHits[i].point.y > ground)
                {
                    ground = _groundHits[i].point.y;
                }
            }
            if (y <= ground)
            {
                _fallSpeed = 0f;
                return ground;
            }
            return y;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponentInParent<UltimateCharacterLocomotion>() == this)
            {
                return;
            }
            foreach (Ability ability in _abilities)
            {
                if (ability.Enabled)
                {
                    ability.OnTriggerEnter(other);
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.GetComponentInParent<UltimateCharacterLocomotion>() == this)
            {
                return;
            }
            foreach (Ability ability in _abilities)
            {
                if (ability.Enabled)
                {
                    ability.OnTriggerExit(other);
                }
            }
        }
    }
}
