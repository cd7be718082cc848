// Stand-in for UnityEngine.AI's NavMesh (Unity can't be had here): no baked mesh, so every point samples as
// on the mesh, and a path is the straight line from start to end when the end has ground (a solid collider
// a unit above or below it at most); to a point with no ground there is no path.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public class NavMeshPath
    {
        private Vector3[] _corners = new Vector3[0];

        public Vector3[] corners
        {
            get => (Vector3[])_corners.Clone();
            internal set => _corners = value;
        }

        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, distance = 0f, hit = true };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            bool ground = Physics.Raycast(targetPosition + Vector3.up, Vector3.down, out _, 2f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            path.corners = ground ? new[] { sourcePosition, targetPosition } : new Vector3[0];
            path.status = ground ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            return ground;
        }
    }
}
