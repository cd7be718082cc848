using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Walks to random points around the bot, waiting at each; also the path following shared by the
/// chase and flee behaviors.
/// </summary>
[CreateAssetMenu(fileName = "RoamAround", menuName = "Among/Ai/Behaviors/Roam Around")]
public class RoamAroundBehavior : AiBehaviorBase
{
    [SerializeField, Header("Roam Settings")] protected float _pathUpdateRate = 1f;
    [SerializeField] private float _roamRange = 10f;
    [SerializeField] private float _roamWait = 2f;
    [SerializeField, Tooltip("Distance on the ground at which a path point counts as reached")] private float _arriveDistance = 1f;

    public override void OnStart(AiController ai)
    {
        MoveRandomly(ai);

        ai.Data.Timer.SetTime(_pathUpdateRate, true);
        ai.Data.TimerC.SetTime(ai.Data.RoamWait > 0f ? ai.Data.RoamWait : _roamWait, true);
    }

    public override void OnUpdate(AiController ai)
    {
        if (!PathUpdate(ai))
        {
            MoveRandomly(ai);

            return;
        }

        // TimerC only runs down while the bot stands at the end of its path.
        if (ai.Data.Index >= ai.Data.PathPoints.Count && ai.Data.TimerC.Tick(true))
        {
            MoveRandomly(ai);
        }

        if (ai.Data.ThinkRate.Tick(true))
        {
            PerformPathInput(ai);
        }
    }

    public override void OnExit(AiController ai)
    {
        ai.SetMovementInput(Vector2.zero);
        ai.SetRotationInput(0f);
    }

    /// <summary>
    /// Recalculates the path to Data.Target every _pathUpdateRate seconds (Data.Timer); false while
    /// the path does not reach the target.
    /// </summary>
    protected bool PathUpdate(AiController ai)
    {
        if (ai.Data.Timer.Tick(true))
        {
            CalculatePath(ai);
        }

        return ai.Data.Path.status == NavMeshPathStatus.PathComplete;
    }

    /// <summary>
    /// Heads for a random point within the roam range (the bot's level one, if set) on the ground plane.
    /// </summary>
    protected void MoveRandomly(AiController ai)
    {
        Vector3 offset = Random.insideUnitSphere * (ai.Data.RoamRange > 0f ? ai.Data.RoamRange : _roamRange);
        offset.y = 0f;
        ai.Data.Target = ai.transform.position + offset;

        CalculatePath(ai);
    }

    /// <summary>
    /// Steers toward the next path point not yet reached; stops at the end of the path.
    /// </summary>
    protected void PerformPathInput(AiController ai)
    {
        while (ai.Data.Index >= 0 && ai.Data.Index < ai.Data.PathPoints.Count)
        {
            Vector3 heading = ai.Data.PathPoints[ai.Data.Index] - ai.transform.position;
            heading.y = 0f;

            if (heading.sqrMagnitude > _arriveDistance * _arriveDistance)
            {
                // Movement is given in the bot's own frame, so it heads for the point while it
                // turns; e.g. a point 90 degrees to the right gives input (1, 0) and rotation 0.5.
                Vector3 local = ai.transform.InverseTransformDirection(heading.normalized);
                ai.SetMovementInput(new Vector2(local.x, local.z));
                ai.SetRotationInput(Vector3.Angle(ai.transform.forward, heading) / (local.x < 0f ? -180f : 180f));

                return;
            }

            ai.Data.Index++;
        }

        ai.SetMovementInput(Vector2.zero);
        ai.SetRotationInput(0f);
    }
}
