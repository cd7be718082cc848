/*
 * A Button that tints several graphics at once on each state change instead of a single target
 * graphic. The graphics come from the MultiImageTargetGraphics component required on the same
 * object and are read again on every transition.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(MultiImageTargetGraphics))]
public class MultiImageButton : Button {
    private Graphic[] graphics;
    private MultiImageTargetGraphics targetGraphics;
    protected override void Start() {
		base.Start();
    }

    protected override void DoStateTransition(SelectionState state, bool instant) {

        // With no graphics listed, the transition is skipped and the base tint is not applied
        // either.
        if (!GetGraphics()) {
            return;
        }

        Color tintColor;
        switch (state) {
            case SelectionState.Normal:
                tintColor = this.colors.normalColor;
                break;
            case SelectionState.Highlighted:
                tintColor = this.colors.highlightedColor;
                break;
            case SelectionState.Pressed:
                tintColor = this.colors.pressedColor;
                break;
            case SelectionState.Selected:
                tintColor = this.colors.selectedColor;
                break;
            case SelectionState.Disabled:
                tintColor = this.colors.disabledColor;
                break;
            default:
                tintColor = Color.white;
                break;
        }

        foreach (var graphic in graphics) {
            // Every graphic fades to the same colour over the button's fade duration, or at once
            // when instant; alpha is faded and time scale is ignored.
            graphic.CrossFadeColor(tintColor, instant ? 0f : this.colors.fadeDuration, true, true);
        }

    }

    private bool GetGraphics() {

        // The component is cached after the first lookup, but its graphics array is fetched on
        // every call.
        if (!targetGraphics) {
            targetGraphics = GetComponent<MultiImageTargetGraphics>();
        }

        graphics = targetGraphics?.GetTargetGraphics;

        if (graphics != null && graphics.Length > 0) {
            return true;
        }

        return false;
    }
}
