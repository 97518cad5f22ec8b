// Stand-in for the Unity engine (not Unity's code): a plain physics, with every collider taken as an axis-aligned box
// in world space (rotation ignored), bodies that fall and rest on static colliders, and a character controller.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Impulse
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    public static class LayerMask
    {
        static List<string> layers = new List<string> { "Default" };

        // a name not yet known takes the next free layer
        public static int NameToLayer(string name)
        {
            if (!layers.Contains(name))
            {
                layers.Add(name);
            }
            return layers.IndexOf(name);
        }

        public static int GetMask(params string[] names) => names.Aggregate(0, (mask, name) => mask | 1 << NameToLayer(name));
    }

    public abstract class Collider : Component
    {
        internal abstract Bounds localBounds { get; }

        // the box in world space, scaled by the transform's scale
        internal Bounds bounds
        {
            get
            {
                Bounds local = localBounds;
                Vector3 scale = transform.lossyScale;
                Vector3 size = Vector3.Scale(local.size, scale);
                return new Bounds(transform.position + Vector3.Scale(local.center, scale), new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)));
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds localBounds => new Bounds(center, size);
    }

    // a vertical capsule, taken as the box around it
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = .5f;
        public float height = 2;
        const float skinWidth = .08f;

        internal override Bounds localBounds => new Bounds(center, new Vector3(radius * 2, height, radius * 2));

        public bool isGrounded { get; private set; }

        // sideways motion is free; a downward part stops on the top of a static collider beneath, and one that ends within
        // skinWidth of it rests on it
        public void Move(Vector3 motion)
        {
            Bounds box = bounds;
            box.center += new Vector3(motion.x, 0, motion.z);
            float? floor = Physics.FloorBelow(box, box.min.y + skinWidth, Physics.StaticColliders(this));
            isGrounded = floor.HasValue && motion.y <= 0 && box.min.y + motion.y <= floor.Value + skinWidth;
            if (isGrounded)
            {
                motion.y = floor.Value - box.min.y;
            }
            transform.position += motion;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        Vector3 angularVelocity;
        Vector3 force, torque;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Impulse)
            {
                velocity += force;
            }
            else
            {
                this.force += force;
            }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position)
        {
            this.force += force;
            torque += Vector3.Cross(position - transform.position, force);
        }

        public void AddRelativeForce(Vector3 force)
        {
            this.force += transform.rotation * force;
        }

        public void AddRelativeTorque(Vector3 torque)
        {
            this.torque += transform.rotation * torque;
        }

        // integrates the forces of the last frame and gravity (mass 1, unit inertia); a body that comes down onto a static collider rests on its top
        internal void Step(float deltaTime, List<Collider> statics)
        {
            if (!isKinematic)
            {
                velocity += (Physics.gravity + force) * deltaTime;
                angularVelocity += torque * deltaTime;
                var collider = GetComponent<Collider>();
                float bottom = collider == null ? transform.position.y : collider.bounds.min.y;
                transform.position += velocity * deltaTime;
                if (angularVelocity.sqrMagnitude > 0)
                {
                    transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * deltaTime / Mathf.Deg2Rad, angularVelocity) * transform.rotation;
                }
                Bounds box = collider == null ? new Bounds(transform.position, Vector3.zero) : collider.bounds;
                float? floor = Physics.FloorBelow(box, bottom + 1e-4f, statics);
                if (floor.HasValue && box.min.y < floor.Value)
                {
                    transform.position += new Vector3(0, floor.Value - box.min.y, 0);
                    velocity = Vector3.zero;
                    angularVelocity = Vector3.zero;
                }
            }
            force = Vector3.zero;
            torque = Vector3.zero;
        }
    }

    public static class Physics
    {
        internal static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);

        internal static void Step(float deltaTime)
        {
            var statics = StaticColliders(null);
            foreach (var body in Scene.objects.SelectMany(o => o.components).OfType<Rigidbody>().ToList())
            {
                body.Step(deltaTime, statics);
            }
        }

        static List<Collider> colliders;
        static int collidersAtChange = -1;

        // the colliders of objects in the scene, not destroyed, whose layer is in the mask
        static IEnumerable<Collider> Colliders(int layerMask)
        {
            if (collidersAtChange != Scene.changes)
            {
                colliders = Scene.objects.SelectMany(o => o.components).OfType<Collider>().ToList();
                collidersAtChange = Scene.changes;
            }
            return colliders.Where(c => !c.gameObject.destroyed && (layerMask & 1 << c.gameObject.layer) != 0);
        }

        // the colliders whose objects have no Rigidbody
        internal static List<Collider> StaticColliders(Collider self) => Colliders(~0).Where(c => c != self && c.GetComponent<Rigidbody>() == null).ToList();

        // the highest top, at or below the given height, of a static collider under the box
        internal static float? FloorBelow(Bounds box, float height, List<Collider> statics)
        {
            float? floor = null;
            foreach (var collider in statics)
            {
                Bounds other = collider.bounds;
                if (other.max.y <= height && other.max.y > (floor ?? float.MinValue) &&
                    box.min.x < other.max.x && box.max.x > other.min.x && box.min.z < other.max.z && box.max.z > other.min.z)
                {
                    floor = other.max.y;
                }
            }
            return floor;
        }

        // the distance along the ray at which it enters the box grown by radius (0 from inside it), or null where it misses
        static float? Enter(Bounds box, Vector3 origin, Vector3 direction, float radius, out int axis)
        {
            float near = 0, far = float.MaxValue;
            Vector3 boxMin = box.min, boxMax = box.max;
            axis = -1;
            for (int a = 0; a < 3; a++)
            {
                float min = boxMin[a] - radius, max = boxMax[a] + radius;
                if (Math.Abs(direction[a]) < 1e-7f)
                {
                    if (origin[a] < min || origin[a] > max)
                    {
                        return null;
                    }
                    continue;
                }
                float t0 = (min - origin[a]) / direction[a], t1 = (max - origin[a]) / direction[a];
                if (t0 > t1)
                {
                    (t0, t1) = (t1, t0);
                }
                if (t0 > near)
                {
                    near = t0;
                    axis = a;
                }
                far = Math.Min(far, t1);
                if (near > far)
                {
                    return null;
                }
            }
            return near;
        }

        // the nearest hit within maxDistance; a ray that starts inside a collider does not hit it
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            Vector3 direction = ray.direction.normalized;
            foreach (var collider in Colliders(layerMask))
            {
                float? distance = Enter(collider.bounds, ray.origin, direction, 0, out int axis);
                if (distance > 0 && distance <= maxDistance && distance < hitInfo.distance)
                {
                    var normal = new Vector3();
                    normal[axis] = -Math.Sign(direction[axis]);
                    hitInfo = new RaycastHit { collider = collider, point = ray.origin + direction * distance.Value, normal = normal, distance = distance.Value };
                }
            }
            return hitInfo.collider is not null;
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) =>
            CapsuleCastAll(origin, origin, radius, direction, maxDistance, layerMask);

        // the sweep of the capsule's two end spheres: every collider met, once, at its nearest distance
        public static RaycastHit[] CapsuleCastAll(Vector3 point0, Vector3 point1, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            direction.Normalize();
            var hits = new List<RaycastHit>();
            foreach (var collider in Colliders(layerMask))
            {
                Bounds box = collider.bounds;
                float? distance = new[] { Enter(box, point0, direction, radius, out _), Enter(box, point1, direction, radius, out _) }.Min();
                if (distance <= maxDistance)
                {
                    hits.Add(new RaycastHit { collider = collider, point = point0 + direction * distance.Value, normal = -direction, distance = distance.Value });
                }
            }
            return hits.ToArray();
        }

        // every collider within radius of center
        public static Collider[] OverlapSphere(Vector3 center, float radius, int layerMask) =>
            Colliders(layerMask).Where(c =>
            {
                Bounds box = c.bounds;
                var nearest = new Vector3(Math.Clamp(center.x, box.min.x, box.max.x), Math.Clamp(center.y, box.min.y, box.max.y), Math.Clamp(center.z, box.min.z, box.max.z));
                return (nearest - center).sqrMagnitude <= radius * radius;
            }).ToArray();
    }
}
