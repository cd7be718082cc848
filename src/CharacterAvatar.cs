/*
 * Handles the look of a character model. Start caches its Animator, records the original material
 * in one chosen slot of each listed renderer plus the first renderer's layer, and turns off
 * Rigidbody collisions. Invisible swaps that slot to the shared invisibility material and layer
 * and back, and Swallow hides the shadow and shrinks the model along a curve.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterAvatar : MonoBehaviour
{
    [SerializeField]
    private int _invisibilityMaterialIndex;

    [SerializeField]
    private Renderer[] _invisibilityAbilityRenderers;

    [SerializeField]
    private GameObject _shadow;

    [SerializeField]
    private AnimationCurve _swallowShrinkAnimation = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 0.0f);

    [SerializeField]
    private float _swallowShrinkSpeed = 1f;

    private Material[] _originalMaterials;
    private int _originalLayer;

    private Animator _animator;
    public Animator Animator => _animator;

    private void Start()
    {
        _animator = GetComponentInChildren<Animator>();

        if (_invisibilityAbilityRenderers != null && _invisibilityAbilityRenderers.Length > 0)
        {
            // Only the first renderer's layer is kept, so every renderer returns to that layer
            // when made visible again.
            _originalLayer = _invisibilityAbilityRenderers[0].gameObject.layer;
            _originalMaterials = new Material[_invisibilityAbilityRenderers.Length];
            for (int i = 0; i < _invisibilityAbilityRenderers.Length; i++)
            {
                //Save original material
                if (_invisibilityMaterialIndex == 0)
                {
                    _originalMaterials[i] = _invisibilityAbilityRenderers[i].sharedMaterial;
                }
                else
                {
                    _originalMaterials[i] = _invisibilityAbilityRenderers[i].sharedMaterials[_invisibilityMaterialIndex];
                }
            }
        }

        //Disable bot collision for faster performance
        var rb = GetComponent<Rigidbody>();
        if (rb)
            rb.detectCollisions = false;
    }

    public void Invisible(bool invisible)
    {
        // Uses the materials saved in Start, so it is meant to be called after Start has run.
        for (int i = 0; i < _invisibilityAbilityRenderers.Length; i++)
        {
            //Replace material
            if (_invisibilityMaterialIndex == 0)
            {
                _invisibilityAbilityRenderers[i].sharedMaterial = invisible ? CyviRa.Settings.EasySettingsProvider<MainSettings>.Instance.InvisibilityMaterial : _originalMaterials[i];
            }
            else
            {
                // The getter returns a copy of the array, so the changed copy must be assigned
                // back for the swap to show.
                var materials = _invisibilityAbilityRenderers[i].sharedMaterials;
                materials[_invisibilityMaterialIndex] = invisible ? CyviRa.Settings.EasySettingsProvider<MainSettings>.Instance.InvisibilityMaterial : _originalMaterials[i];
                _invisibilityAbilityRenderers[i].sharedMaterials = materials;
            }
            _invisibilityAbilityRenderers[i].gameObject.layer = invisible ? CyviRa.Settings.EasySettingsProvider<MainSettings>.Instance.InvisibilityLayer : _originalLayer;
        }
    }

    public void Swallow()
    {
        _shadow.SetActive(false);
        StartCoroutine(swallowShrinking());
    }

    private IEnumerator swallowShrinking()
    {
        var startScale = transform.localScale;
        float time = 0;
        while (time < 1f)
        {
            // Progress runs from 0 to 1 at _swallowShrinkSpeed per second: speed 1 takes about one
            // second and speed 2 about half a second. With the default curve the scale falls
            // linearly toward zero.
            time += Time.deltaTime * _swallowShrinkSpeed;
            transform.localScale = startScale * _swallowShrinkAnimation.Evaluate(time);
            yield return null;
        }
    }
}
