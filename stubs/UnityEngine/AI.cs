// Stand-in for Unity's UnityEngine.AI (NavMeshAgent), written for this project: the whole ground is the NavMesh,
// so an agent walks in a straight line to its destination.
using System;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool updateRotation { get; set; } = true;

        [field: NonSerialized]
        public bool isStopped { get; set; }

        [field: NonSerialized]
        public bool hasPath { get; private set; }

        [field: NonSerialized]
        public Vector3 velocity { get; private set; }

        [NonSerialized]
        private Vector3 _destination;

        /// <summary>
        /// Always false here, because SetDestination sets the path at once. Unity computes paths
        /// asynchronously and can report true for a few frames after SetDestination.
        /// </summary>
        public bool pathPending => false;

        public Vector3 destination
        {
            get => hasPath ? _destination : transform.position;
            set => SetDestination(value);
        }

        /// <summary>The ground distance to the destination, 0 without a path.</summary>
        public float remainingDistance => hasPath ? Flat(_destination - transform.position).magnitude : 0f;

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            _destination = target;
            hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            hasPath = false;
            velocity = Vector3.zero;
        }

        private void OnDisable() => ResetPath();

        private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        /// <summary>One frame: a straight step toward the destination at speed, none within stoppingDistance or while stopped.</summary>
        internal void Step(float dt)
        {
            Vector3 toTarget = Flat(_destination - transform.position);
            float distance = toTarget.magnitude;
            if (!hasPath || isStopped || distance <= stoppingDistance || distance == 0f || dt <= 0f)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 direction = toTarget / distance;
            // The agent moves at full speed from the first frame, whereas Unity's agent speeds up
            // according to its acceleration setting.
            float step = Mathf.Min(speed * dt, distance);
            transform.position += direction * step;
            velocity = direction * (step / dt);
            if (updateRotation)
            {
                transform.rotation = Quaternion.LookRotation(direction);
            }
        }
    }
}

namespace UnityEngine
{
    public static partial class Host
    {
        static partial void NavigationFrame()
        {
            foreach (AI.NavMeshAgent agent in Engine.Live<AI.NavMeshAgent>())
            {
                if (agent.isActiveAndEnabled)
                {
                    agent.Step(Time.deltaTime);
                }
            }
        }
    }
}
