/*
 * Acts entirely in OnStart: it presses invisibility and moves to the next behavior, or runs the
 * contingency behavior when the cooldown is running. Evaluate keeps it from being picked while the
 * cooldown runs. If no next behavior qualifies, the bot stays here, and the empty update leaves it
 * idle.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GoInvisible", menuName = "Among/Ai/Behaviors/Go Invisible")]
public class GoInvisibleBehavior : AiBehaviorBase
{
    public override string NextBehaviorDescription => "What to do after becoming invisible";
    public override string ContingencyBehaviorDescription => "What to do if cannot become invisible";

    public override void OnStart(AiController ai)
    {
        if (ai.NetworkedPlayer.InvisibleCooldown.Running)
        {
            ContingecyBehavior(ai);
            return;
        }

        ai.NetworkedPlayer.PressInvisibleInput();
        NextBehavior(ai);
    }

    public override void OnExit(AiController ai)
    { }

    public override void OnUpdate(AiController ai)
    { }

    public override bool Evaluate(AiController ai)
    {
        return !ai.NetworkedPlayer.InvisibleCooldown.Running;
    }
}
