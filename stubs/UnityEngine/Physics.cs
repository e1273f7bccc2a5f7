// Stand-in for the Unity engine's physics queries (UnityEngine): colliders keep their real shape,
// and Physics.OverlapCapsule tests them against the capsule. Rigidbodies take forces and move by
// their velocities once a frame, slowed by their drags; there are no collisions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Impulse, VelocityChange }

    [Serializable]
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>Distance from a world point to the collider's surface (0 inside).</summary>
        internal abstract float Distance(Vector3 worldPoint);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override float Distance(Vector3 p)
        {
            // Nearest point of the box, found in its local space and measured back in world space.
            var local = transform.InverseTransformPoint(p) - center;
            var h = size * 0.5f;
            var nearest = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
            return Vector3.Distance(p, transform.TransformPoint(nearest + center));
        }
    }

    public static class Physics
    {
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var result = new List<Collider>();
            float length = Vector3.Distance(point0, point1);
            // Tests only points sampled along the segment, spaced at most a quarter radius apart
            // (radius 1 and length 2 give 9 points), not the exact capsule as Unity does, so a
            // thin collider lying between samples can be missed.
            int steps = Math.Max(1, (int)Math.Ceiling(length / Math.Max(radius * 0.25f, 1e-3f)));
            foreach (Collider c in (List<object>)Engine.FindObjects(typeof(Collider), false))
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                for (int i = 0; i <= steps; i++)
                    if (c.Distance(Vector3.Lerp(point0, point1, (float)i / steps)) <= radius) { result.Add(c); break; }
            }
            return result.ToArray();
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;

        internal void Step(float dt)
        {
            velocity *= Math.Max(0f, 1f - drag * dt);
            angularVelocity *= Math.Max(0f, 1f - angularDrag * dt);
            transform.position += velocity * dt;
            float speed = angularVelocity.magnitude;
            if (speed > 1e-6f) transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity / speed) * transform.rotation;
        }
        /// <summary>
        /// Acts as if the mass were 1, where Unity divides Force and Impulse by the body's mass.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            velocity += mode == ForceMode.VelocityChange || mode == ForceMode.Impulse ? force : force * Time.fixedDeltaTime;
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) =>
            angularVelocity += transform.TransformDirection(torque) * Time.fixedDeltaTime;
    }
}
