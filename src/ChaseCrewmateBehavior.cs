/*
 * Chases the current opponent as an impostor, using the path following inherited from
 * RoamAroundBehavior. It keeps retargeting the opponent's position and presses kill when within
 * attack range on the ground plane. After _forgetRate seconds without sight it drops the opponent
 * and runs the contingency behavior, and once the opponent is missing or dead it moves to the next
 * behavior.
 */
using UnityEngine;
using UnityEngine.AI;

[CreateAssetMenu(fileName = "ChaseCrewmate", menuName = "Among/Ai/Behaviors/Chase Crewmate")]
public class ChaseCrewmateBehavior : RoamAroundBehavior
{
    [Space]

    [SerializeField, Header("Chase Settings")] private float _forgetRate = 5f;

    public override string NextBehaviorDescription => "What to do after killing the target";
    public override string ContingencyBehaviorDescription => "What to do after missing the target";

    public override void OnStart(AiController ai)
    {
        // Needs Data.Opponent already set; SeeOpponentBehavior assigns it before switching.
        ai.Data.Target = ai.Data.Opponent.transform.position;

        CalculatePath(ai);

        ai.Data.Timer.SetTime(_pathUpdateRate, true);
        ai.Data.TimerC.SetTime(_forgetRate, true);
        ai.Data.Evaluation = false;
    }

    public override void OnUpdate(AiController ai)
    {
        if (!PathUpdate(ai))
        {
            // On this branch an invalid or partial path retargets the opponent, and only the
            // attack check runs, with no path input.
            if (ai.Data.Path.status == NavMeshPathStatus.PathInvalid || ai.Data.Path.status == NavMeshPathStatus.PathPartial)
            {
                ai.Data.Target = ai.Data.Opponent.transform.position;
            }

            if (ai.Data.ThinkRate.Tick(true))
            {
                AttackRoutine(ai);
            }

            return;
        }

        // TimerC advances only while sight is lost and is reset when the bot sees the opponent.
        // With 5 s, five unseen seconds set Evaluation, and the next think tick gives up.
        if (!ai.CanSeeTarget(ai.Data.Opponent))
        {
            if (ai.Data.TimerC.Tick())
            {
                ai.Data.Evaluation = true;
            }
        }
        else
        {
            ai.Data.TimerC.Reset();
            ai.Data.Evaluation = false;
        }

        if (ai.Data.ThinkRate.Tick(true))
        {
            AttackRoutine(ai);

            if (ai.Data.Evaluation)
            {
                ai.Data.Opponent = null;
                ContingecyBehavior(ai);
            }

            PerformPathInput(ai);
        }
    }

    /// <summary>
    /// Uses flat distance, so a target 1.5 units away horizontally counts as in range whatever the
    /// height difference.
    /// </summary>
    private void AttackRoutine(AiController ai)
    {
        if (!ai.Data.Opponent || ai.Data.Opponent.Dead)
        {
            NextBehavior(ai); return;
        }

        ai.Data.Target = ai.Data.Opponent.transform.position;

        Vector2 fromPosition = new Vector2(ai.transform.position.x, ai.transform.position.z);
        Vector2 toPosition = new Vector2(ai.Data.Opponent.transform.position.x, ai.Data.Opponent.transform.position.z);

        float distance = (fromPosition - toPosition).magnitude;

        if (distance <= ai.NetworkedPlayer.AttackRange)
        {
            ai.NetworkedPlayer.PressKillInput();
        }
    }
}
