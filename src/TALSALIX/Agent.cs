using Pathfinding;
using UnityEngine;

namespace TALSALIX
{
    public class Agent : MonoBehaviour
    {
        public bool usingPath;  // pathing is required for this agent
        public Vector3 curGoal; // pathing goal for this agent
        public bool debug;      // show gizmos

        // variables to control how it traverses the map
        private float repathRate = 1.0f;    // rate at which path gets updated
        /// <summary>
        /// Starting at -1 lets the first path request go out on the first Update.
        /// </summary>
        private float lastRepath = -1.0f;
        private float nextWaypointDistance = 1.0f;
        private Seeker seeker;  // component for creating paths
        private Path path;      // represents path created by Seeker object
        private int currentWaypoint;    // an element in the path

        private GridGraph NavGraph { get { return AstarPath.active.data.gridGraph; } }
        /// <summary>
        /// Reading this or NextPathWaypoint with no path throws; check IsPathValid first, which
        /// also guarantees that currentWaypoint + 1 is in range.
        /// </summary>
        public Vector3 CurrentPathWaypoint { get { return path.vectorPath[currentWaypoint]; } }
        public Vector3 NextPathWaypoint { get { return path.vectorPath[currentWaypoint + 1]; } }
        public bool IsPathValid { get { return path != null && currentWaypoint < (path.vectorPath.Count - 1); } }
        public GraphNode NearestNode { get { return NavGraph.GetNearest(transform.position).node; } }

        // initialise reference to the component
        private void Awake()
        {
            seeker = GetComponent<Seeker>();
        }

        // pathfinding update
        private void Update()
        {
            UpdatePath();
        }

        /// <summary>
        /// upon receiving the path that has been constructed, release resources from previous path and
        /// then set currentWaypoint to the element in the path we'll go to first.
        /// </summary>
        /// <param name="p"> path to use </param>
        public void OnPathComplete(Path p)
        {
            // The old path is released and the new one claimed so the Seeker's pooling does not
            // recycle a path that is still in use.
            if (path != null)
                path.Release(this, false);

            path = p;
            p.Claim(this);

            currentWaypoint = 0;
        }

        /// <summary>
        /// this tells us that an Agent needs its path constructed
        /// </summary>
        public void GetPath(Vector3 goal, Heuristic heuristic = null)
        {
            curGoal = goal;

            // dont repath continually, recalculate the path at fixed intervals
            usingPath = true;
        }

        /// <summary>
        /// updates the Agent's path according to the repath rate
        /// and to the distance to each waypoint
        /// </summary>
        private void UpdatePath()
        {
            if (!usingPath)
                return;

            if (Time.time - lastRepath > repathRate && seeker.IsDone())
            {
                // Setting lastRepath up to half a repath interval into the future staggers
                // requests, so agents that were created together do not all repath on the same
                // frame.
                lastRepath = Time.time + Random.value * repathRate * 0.5f;

                // StartPath is asynchronous, and OnPathComplete swaps the path in later; IsDone
                // above stops requests from overlapping.
                seeker.StartPath(transform.position, curGoal, OnPathComplete);
            }

            if (path == null)
            {
                // if we have no valid path, then stay still
                return;
            }

            if (currentWaypoint > path.vectorPath.Count)
            {
                return;
            }

            // When the index reaches the end it is pushed one past Count, so the check above halts
            // any further waypoint advancing until a new path resets it.
            if (currentWaypoint == path.vectorPath.Count)
            {
                currentWaypoint++;
                return;
            }

            Vector3 pos = transform.position;
            // A waypoint counts as reached within nextWaypointDistance, compared as squared
            // distances to avoid a square root.
            if ((pos - path.vectorPath[currentWaypoint]).sqrMagnitude < nextWaypointDistance * nextWaypointDistance)
            {
                currentWaypoint++;
                return;
            }
        }

        private void OnDespawned()
        {
            curGoal = Vector3.zero;
        }
    }
}
