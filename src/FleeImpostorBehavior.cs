/*
 * Makes a crewmate flee an impostor. At the start, and again when it reaches the end of its path,
 * it either goes invisible at random and switches to the alternate behavior, or picks a patrol
 * point ranked by how far it lies in the direction away from the impostor. Think ticks end the
 * flight through NextBehavior once the opponent is gone or beyond the safe distance. They may also
 * trigger invisibility or, when the impostor is within danger distance, the contingency behavior.
 * Bots that are invisible skip vision, and bots that are hidden or invisible never pick this
 * behavior.
 */
using CyviRa.Utilities;
using CyviRa.Tools;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

[CreateAssetMenu(fileName = "FleeImpostor", menuName = "Among/Ai/Behaviors/Flee Impostor")]
public class FleeImpostorBehavior : RoamAroundBehavior
{
    [Space]

    [SerializeField, Header("Flee Settings")] [RootSquared] private float _safeDistance = 10f;
    [SerializeField, Range(0, 1)] private float _invisibilityChance = 0.75f;
    /// <summary>
    /// At 1 the safest point is always taken; lower values widen the pick toward less safe points.
    /// </summary>
    [SerializeField, Range(0, 1), Tooltip("How accurately chose a good flee point")] private float _fleePointAnalyzis = 0.75f;
    [SerializeField, Tooltip("Minimum distance to trigger the contingency plan")] private float _dangerDistance = 5f;
    /// <summary>
    /// Squared, so 100 means within 10 units of the last path point.
    /// </summary>
    [SerializeField, RootSquared, Tooltip("Choose a new flee point if the Impostor is still close and bot is arriving at the destination, to prevent crewmates from trapping themselves")] private float _refleeArriveDistance = 100f;

    /// <summary>
    /// Static fields shared by all bots; SortBySafest reads them, so they are set before Sort.
    /// </summary>
    private static Transform _testOpponent;
    private static Vector3 _testHeading;
    private static List<Transform> _testPoints = new List<Transform>();
    private static List<Vector3> _startingPath = new List<Vector3>();

    public override string NextBehaviorDescription => "What to do after escaping the target";
    public override string AlternateBehaviorDescription => "What to do after becoming invisible";
    public override string ContingencyBehaviorDescription => "What to do if the enemy is really close";

    public override void OnStart(AiController ai)
    {
        Escape(ai);
    }

    /// <summary>
    /// Returns true only when the bot went invisible and switched behavior.
    /// </summary>
    private bool Escape(AiController ai)
    {
        if (!ai.NetworkedPlayer.InvisibleCooldown.Running && ai.TryRandomChance(_invisibilityChance))
        {
            ai.NetworkedPlayer.PressInvisibleInput();
            AlternateBehavior(ai);

            return true;
        }

        _testOpponent = ai.Data.Opponent.transform;
        _testHeading = ai.transform.position - ai.Data.Opponent.transform.position;

        _testPoints.Clear();

        for (int i = 0; i < LevelManager.Instance.AiSpawner.PatrolPoints.Length; i++)
        {
            _testPoints.Add(LevelManager.Instance.AiSpawner.PatrolPoints[i]);
        }

        _testPoints.Sort(SortBySafest);

        // At 0.75, random falls in 0 to 0.25 and becomes 0 to 0.0625 after squaring. With 20
        // points the index is then 0 or 1 (20 × 0.0625 = 1.25). Squaring biases the pick toward
        // the safest points.
        float random = Random.Range(0, 1f - _fleePointAnalyzis);
        random *= random;

        int index = (int)(_testPoints.Count * random);

        ai.Data.Points = _startingPath.ToArray();

        ai.Data.Target = _testPoints[index].position;

        CalculatePath(ai);

        ai.Data.Timer.SetTime(_pathUpdateRate, true);
        return false;
    }

    private int SortBySafest(Transform a, Transform b)
    {
        // Projects each point's offset from the opponent onto the opponent-to-bot direction; the
        // sort is descending, so the points farthest along the flight direction come first.
        float dot1 = Vector3.Dot(a.position - _testOpponent.position, _testHeading);
        float dot2 = Vector3.Dot(b.position - _testOpponent.position, _testHeading);

        return dot2.CompareTo(dot1);
    }

    public override void OnUpdate(AiController ai)
    {
        if (!PathUpdate(ai))
        {
            MoveRandomly(ai);

            return;
        }

        if (ai.Data.ThinkRate.Tick(true))
        {
            if (!ai.Data.Opponent || ai.Data.Opponent.Dead)
            {
                ai.Data.Opponent = null;
                NextBehavior(ai); return;
            }

            Vector2 position1 = new Vector2(ai.transform.position.x, ai.transform.position.z);
            Vector2 position2 = new Vector2(ai.Data.Opponent.transform.position.x, ai.Data.Opponent.transform.position.z);

            // Planar squared distance, to match _safeDistance.
            if ((position1 - position2).sqrMagnitude > _safeDistance)
            {
                ai.Data.Opponent = null;
                NextBehavior(ai);

                return;
            }

            // With no path points, Index 0 >= Count 0 short-circuits before Count − 1 is indexed.
            if (ai.Data.Index >= ai.Data.PathPoints.Count || (ai.transform.position - ai.Data.PathPoints[ai.Data.PathPoints.Count - 1]).sqrMagnitude <= _refleeArriveDistance)
            {
                // Going invisible switches behavior, which ends this update.
                if (Escape(ai)) return;
            }

            // If Escape just rolled, the one-second throttle in AiController makes this roll fail.
            if (!ai.NetworkedPlayer.InvisibleCooldown.Running && ai.TryRandomChance(_invisibilityChance))
            {
                ai.Data.Opponent = null;
                ai.NetworkedPlayer.PressInvisibleInput();

                AlternateBehavior(ai);

                return;
            }

            // Unlike the safe check, this uses the 3D, unsquared distance.
            if ((ai.transform.position - ai.Data.Opponent.transform.position).magnitude <= _dangerDistance)
            {
                ContingecyBehavior(ai);
            }

            PerformPathInput(ai);
        }
    }

    public override bool ValidateVision(AiController ai)
    {
        return !ai.NetworkedPlayer.IsInvisible;
    }

    public override bool Evaluate(AiController ai)
    {
        return !ai.NetworkedPlayer.Hiden && !ai.NetworkedPlayer.IsInvisible;
    }
}
