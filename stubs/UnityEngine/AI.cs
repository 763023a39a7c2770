// Stand-in for Unity's navigation (NavMeshSurface, NavMesh, NavMeshAgent): the walkable area is
// the floors under the surface, and agents walk straight at their speed. Unity can't be had here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        internal static List<(Vector3 min, Vector3 max)> Areas = new();

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            float best = float.MaxValue;
            // This stub ignores areaMask and counts every area; Unity samples only the areas that
            // the mask includes.
            foreach (var (min, max) in Areas)
            {
                var p = new Vector3(Mathf.Clamp(sourcePosition.x, min.x, max.x), max.y, Mathf.Clamp(sourcePosition.z, min.z, max.z));
                float d = Vector3.Distance(p, sourcePosition);
                if (d <= maxDistance && d < best) { best = d; hit = new NavMeshHit { position = p }; }
            }
            return best < float.MaxValue;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        [NonSerialized] private Vector3? _destination;
        public Vector3 velocity { get; private set; }
        public bool hasPath => _destination.HasValue;
        public float remainingDistance => _destination.HasValue ? Vector3.Distance(Flat(transform.position), Flat(_destination.Value)) : 0f;
        public bool isOnNavMesh => enabled && NavMesh.SamplePosition(transform.position, out _, 0.5f, -1);

        private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

        public bool SetDestination(Vector3 target)
        {
            if (!NavMesh.SamplePosition(target, out var hit, 2f, -1)) return false;
            _destination = hit.position;
            return true;
        }

        public void ResetPath() { _destination = null; velocity = Vector3.zero; }

        public bool Warp(Vector3 newPosition) { transform.position = newPosition; ResetPath(); return true; }

        internal static void StepAll(float dt)
        {
            foreach (var agent in Host.Components.OfType<NavMeshAgent>().Where(a => a.isActiveAndEnabled && a.hasPath).ToList())
            {
                var pos = agent.transform.position;
                var to = new Vector3(agent._destination.Value.x, pos.y, agent._destination.Value.z);
                if (agent.remainingDistance <= agent.stoppingDistance || dt <= 0) { agent.velocity = Vector3.zero; continue; }
                // Here velocity jumps straight to full speed and the agent faces its heading at
                // once; Unity's agent speeds up by its acceleration and turns by its angular
                // speed.
                var next = Vector3.MoveTowards(pos, to, agent.speed * dt);
                agent.velocity = (next - pos) / dt;
                agent.transform.position = next;
                if ((to - pos).sqrMagnitude > 1e-6f) agent.transform.rotation = Quaternion.LookRotation(to - pos);
            }
        }
    }
}

namespace Unity.AI.Navigation
{
    using UnityEngine;
    using UnityEngine.AI;

    public class NavMeshSurface : MonoBehaviour
    {
        /// <summary>Walkable: the top faces, near y = 0, of the solid boxes under this object.</summary>
        public void BuildNavMesh()
        {
            NavMesh.Areas = GetComponentsInChildren<BoxCollider>()
                .Where(c => c.enabled && !c.isTrigger && Math.Abs(c.Bounds.max.y) < 0.25f)
                .Select(c => c.Bounds).ToList();
        }
    }
}
