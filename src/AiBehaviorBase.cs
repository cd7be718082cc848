/*
 * Serves as the base for AI states stored as assets, which AiController runs through OnStart,
 * OnUpdate and OnExit. Each behavior links to follow-up behaviors through four arrays: next,
 * alternate, contingency and seeing an opponent. A transition keeps only the entries that match
 * the bot's role and pass their own Evaluate, picks one of them at random and hands it to
 * AiController.SetBehavior. The pick uses a static scratch list and a static result shared by
 * every behavior and bot. Path helpers fill ai.Data.Path and ai.Data.PathPoints and reset
 * ai.Data.Index, which subclasses then follow.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public abstract class AiBehaviorBase : ScriptableObject
{
    /// <summary>
    /// All matches any bot; Crewmate and Impostor are compared against the bot's NetworkedPlayer
    /// type.
    /// </summary>
    public enum role
    {
        All,
        Crewmate,
        Impostor
    }

    [SerializeField, Tooltip("Only chosen if the player matches the role")] protected role _role;
    /// <summary>
    /// When a transition array has no entry that passes the role and Evaluate checks, the
    /// transition does nothing and the bot keeps its current behavior.
    /// </summary>
    [SerializeField] protected AiBehaviorBase[] _nextBehaviors;
    [SerializeField] protected AiBehaviorBase[] _alternateBehaviors;
    [SerializeField] protected AiBehaviorBase[] _contingencyBehaviors;
    [SerializeField] protected AiBehaviorBase[] _seeOpponentBehaviors;

    /// <summary>
    /// Cleared at the start of every pick, so nothing in it carries over between calls.
    /// </summary>
    private static List<AiBehaviorBase> _potentialBehaviors = new List<AiBehaviorBase>(5);
    private static AiBehaviorBase _chosenBehavior;

    public abstract void OnStart(AiController ai);
    public abstract void OnExit(AiController ai);
    public abstract void OnUpdate(AiController ai);

    public virtual string NextBehaviorDescription => "";
    public virtual string AlternateBehaviorDescription => "";
    public virtual string ContingencyBehaviorDescription => "";
    public virtual string SeeOpponentBehaviorDescription => "";

    /// <summary>
    /// Second gate in PickNextBehavior after the role check; the default accepts every bot.
    /// </summary>
    public virtual bool Evaluate(AiController ai)
    {
        return true;
    }

    /// <summary>
    /// AiController asks this before each vision scan; returning false skips that scan.
    /// </summary>
    public virtual bool ValidateVision(AiController ai)
    {
        return true;
    }

    protected void NextBehavior(AiController ai)
    {
        if (PickNextBehavior(ai, _nextBehaviors, out _chosenBehavior))
            ai.SetBehavior(_chosenBehavior);
    }

    protected void AlternateBehavior(AiController ai)
    {
        if (PickNextBehavior(ai, _alternateBehaviors, out _chosenBehavior))
            ai.SetBehavior(_chosenBehavior);
    }

    protected void ContingecyBehavior(AiController ai)
    {
        if (PickNextBehavior(ai, _contingencyBehaviors, out _chosenBehavior))
            ai.SetBehavior(_chosenBehavior);
    }

    /// <summary>
    /// Players of the same type are ignored, and so is the current opponent seen again.
    /// </summary>
    public void SeeOpponentBehavior(AiController ai, NetworkedPlayer newOpponent)
    {
        if (ai.NetworkedPlayer.Type == newOpponent.Type) return;

        if (ai.Data.Opponent && newOpponent == ai.Data.Opponent) return;

        // When the bot already has both an opponent and a previous one, a new player farther away
        // than the current opponent only becomes PreviousOpponent. Squared distances keep the same
        // ordering without a square root.
        if (ai.Data.Opponent && ai.Data.PreviousOpponent)
        {
            if ((ai.transform.position - ai.Data.Opponent.transform.position).sqrMagnitude < (ai.transform.position - newOpponent.transform.position).sqrMagnitude)
            {
                ai.Data.PreviousOpponent = newOpponent;

                return;
            }
        }

        // The opponent is replaced only if a see-opponent behavior was chosen; PreviousOpponent is
        // updated in either case.
        if (PickNextBehavior(ai, _seeOpponentBehaviors, out _chosenBehavior))
        {
            ai.Data.Opponent = newOpponent;
            ai.SetBehavior(_chosenBehavior);
        }

        ai.Data.PreviousOpponent = newOpponent;
    }

    /// <summary>
    /// Filters by role, then by Evaluate, then picks uniformly. For example, if two of three
    /// entries pass, Random.Range(0, 2) returns 0 or 1, because the integer upper bound is
    /// exclusive.
    /// </summary>
    private bool PickNextBehavior(AiController ai, AiBehaviorBase[] behaviors, out AiBehaviorBase chosen)
    {
        _potentialBehaviors.Clear();

        for (int i = 0; i < behaviors.Length; i++)
        {
            if (behaviors[i]._role == role.All || (behaviors[i]._role == role.Crewmate && ai.Role == NetworkedPlayer.playerType.Crewmate) || (behaviors[i]._role == role.Impostor && ai.Role == NetworkedPlayer.playerType.Imposter))
            {
                if (behaviors[i].Evaluate(ai))
                    _potentialBehaviors.Add(behaviors[i]);
            }
        }

        if (_potentialBehaviors.Count > 0)
        {
            chosen = _potentialBehaviors[Random.Range(0, _potentialBehaviors.Count)];

            return true;
        }

        chosen = null;

        return false;
    }

    public virtual void OnGizmos(AiController ai)
    { }

    protected void CalculatePath(AiController ai)
    {
        CalculatePath(ai, ai.transform.position);
    }

    /// <summary>
    /// Snaps the start onto the NavMesh within 1 and then 2 units, and otherwise keeps it as given.
    /// The target is tried at 1, 3 and 6 units before falling back to the raw target. Index is
    /// reset to 0 on every branch.
    /// </summary>
    protected void CalculatePath(AiController ai, Vector3 startingPoint)
    {
        const int areaMask = NavMesh.AllAreas;

        if (NavMesh.SamplePosition(startingPoint, out NavMeshHit hit, 1f, areaMask))
        {
            startingPoint = hit.position;
        }
        else if (NavMesh.SamplePosition(startingPoint, out hit, 2f, areaMask))
        {
            startingPoint = hit.position;
        }

        if (NavMesh.SamplePosition(ai.Data.Target, out hit, 1f, areaMask))
        {
            NavMesh.CalculatePath(startingPoint, hit.position, areaMask, ai.Data.Path);

            ai.Data.Index = 0;
        }
        else if (NavMesh.SamplePosition(ai.Data.Target, out hit, 3f, areaMask))
        {
            NavMesh.CalculatePath(startingPoint, hit.position, areaMask, ai.Data.Path);

            ai.Data.Index = 0;
        }
        else if (NavMesh.SamplePosition(ai.Data.Target, out hit, 6f, areaMask))
        {
            NavMesh.CalculatePath(startingPoint, hit.position, areaMask, ai.Data.Path);

            ai.Data.Index = 0;
        }
        else
        {
            NavMesh.CalculatePath(startingPoint, ai.Data.Target, areaMask, ai.Data.Path);

            ai.Data.Index = 0;
        }

        ai.Data.PathPoints.Clear();

        // Corner 0 is the start point itself, so following begins at corner 1; a failed path
        // leaves PathPoints empty.
        for (int i = 1; i < ai.Data.Path.corners.Length; i++)
        {
            ai.Data.PathPoints.Add(ai.Data.Path.corners[i]);
        }
    }

    /// <summary>
    /// Replaces the first pending point with the given points. For example, [A,B,C] with [X,Y]
    /// becomes [X,Y,B,C].
    /// </summary>
    protected void PreAppendPath(AiController ai, Vector3[] path)
    {
        if (ai.Data.PathPoints.Count > 0)
        {
            ai.Data.PathPoints.RemoveAt(0);
        }

        ai.Data.PathPoints.InsertRange(0, path);
    }

    /// <summary>
    /// Not throttled, unlike AiController.TryRandomChance. The roll lies in 0 to 0.99, so 0.5
    /// succeeds about 50.5% of the time, 0 never succeeds and 0.99 or more always succeeds.
    /// </summary>
    protected bool TryRandomChance(float chances)
    {
        return Random.Range(0f, 0.99f) < chances;
    }
}
