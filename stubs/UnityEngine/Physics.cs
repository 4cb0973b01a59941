// Stand-in for Unity engine: rigidbodies keep their values, forces change velocity at once, queries compare collider positions (no geometry, rays hit nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1 }

    public enum RigidbodyInterpolation { Interpolate = 1 }

    public enum CollisionDetectionMode { ContinuousDynamic = 2 }

    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1 }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool freezeRotation { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        /// <summary>The body's position is its transform's position.</summary>
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // Force and Impulse are divided by the mass; Acceleration and VelocityChange are not.
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
                velocity += force / mass;
            else
                velocity += force;
        }

        public void AddTorque(Vector3 torque)
        {
            angularVelocity += torque / mass;
        }

        /// <summary>
        /// Pushes the body away from the explosion, the force falling linearly to zero at the radius;
        /// a body beyond the radius is not pushed.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 offset = position - explosionPosition;
            float distance = offset.magnitude;
            if (explosionRadius > 0 && distance > explosionRadius)
                return;
            float falloff = explosionRadius > 0 ? 1f - distance / explosionRadius : 1f;
            AddForce(offset.normalized * explosionForce * falloff);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class WheelCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        public float rpm { get; set; }

        /// <summary>There is no ground: answers false with an empty hit.</summary>
        public bool GetGroundHit(out WheelHit hit)
        {
            hit = default(WheelHit);
            return false;
        }
    }

    public struct WheelHit
    {
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }

        public ContactPoint(Vector3 point, Vector3 normal) // stand-in only
        {
            this.point = point;
            this.normal = normal;
        }
    }

    /// <summary>
    /// A collision the host or a test delivers (OnCollisionEnter(collision)). gameObject and transform
    /// are those of the other collider's rigidbody when it has one, else of the collider itself.
    /// </summary>
    public class Collision
    {
        public Collider collider { get; private set; }
        public Vector3 relativeVelocity { get; private set; }
        public ContactPoint[] contacts { get; private set; }

        public Collision(Collider collider, Vector3 relativeVelocity = default(Vector3), params ContactPoint[] contacts) // stand-in only
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            this.contacts = contacts ?? new ContactPoint[0];
        }

        public GameObject gameObject
        {
            get
            {
                if (collider == null) return null;
                Rigidbody body = collider.GetComponentInParent<Rigidbody>();
                return body != null ? body.gameObject : collider.gameObject;
            }
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }

        public Rigidbody rigidbody
        {
            get { return collider != null ? collider.GetComponentInParent<Rigidbody>() : null; }
        }
    }

    /// <summary>
    /// Queries against the colliders of active objects. A collider is a point: its transform's
    /// position. It is found when that point is inside the shape, its GameObject's layer is in the mask
    /// and it is enabled (triggers included unless Ignore is asked). Rays hit nothing.
    /// </summary>
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if ((c.transform.position - position).sqrMagnitude <= radius * radius)
                    found.Add(c);
            }
            return found.ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Quaternion inverse = Quaternion.Inverse(orientation);
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                Vector3 local = inverse * (c.transform.position - center);
                if (Mathf.Abs(local.x) <= halfExtents.x && Mathf.Abs(local.y) <= halfExtents.y && Mathf.Abs(local.z) <= halfExtents.z)
                    return true;
            }
            return false;
        }

        static List<Collider> Candidates(int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                list.Add(c);
            }
            return list;
        }
    }
}
