// Stand-in of UnityEngine.AI's NavMeshAgent: no navigation mesh here, so the agent walks the
// straight line to its destination at its speed, one step a frame.
namespace UnityEngine.AI
{
    /// <summary>
    /// An agent with a destination moves straight toward it each frame. Once the remaining distance
    /// is no more than one frame's step, it snaps onto the destination and its velocity becomes
    /// zero.
    /// </summary>
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public sealed class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    public sealed class NavMeshAgent : MonoBehaviour
    {
        bool _hasPath;
        Vector3 _destination;

        public float speed { get; set; } = 3.5f;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        /// <summary>
        /// pathPending is always false, pathStatus always PathComplete and SetDestination always
        /// returns true, unlike Unity, where a path can be pending, partial or invalid.
        /// updateRotation is stored but never turns the agent.
        /// </summary>
        public bool pathPending { get { return false; } }
        public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }
        public NavMeshPath path { get; private set; } = new NavMeshPath();
        public Vector3 velocity { get; private set; }

        public bool SetDestination(Vector3 target)
        {
            _destination = target;
            _hasPath = true;
            path = new NavMeshPath { corners = new[] { transform.position, target } };
            return true;
        }

        public void ResetPath()
        {
            _hasPath = false;
            velocity = Vector3.zero;
            path = new NavMeshPath();
        }

        void Update()
        {
            if (!_hasPath || isStopped || !updatePosition)
            {
                velocity = Vector3.zero;
                return;
            }
            var toTarget = _destination - transform.position;
            float step = speed * Time.deltaTime;
            if (toTarget.magnitude <= step)
            {
                transform.position = _destination;
                velocity = Vector3.zero;
                return;
            }
            velocity = toTarget.normalized * speed;
            transform.position = transform.position + velocity * Time.deltaTime;
        }
    }
}
