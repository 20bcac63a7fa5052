// Stand-in for Unity's player loop and physics: boxes only, as shared/design.md sets out. The host steps frames
// with Engine.Frame; the plug-in sees Time, messages, coroutines and casts as in Unity.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // host side: the player loop
    public static class Engine
    {
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        // host side: one frame
        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            // Only OnTriggerStay is sent, once a frame and only to the controller's behaviours,
            // whereas Unity also sends OnTriggerEnter and OnTriggerExit, to both objects, from its
            // physics step.
            foreach (var controller in Object.FindObjectsOfType<CharacterController>())
                foreach (var trigger in Object.FindObjectsOfType<BoxCollider>())
                    if (trigger.isTrigger && trigger.enabled && controller.enabled && controller.Touches(trigger))
                        foreach (var behaviour in controller.gameObject.components.OfType<MonoBehaviour>().ToArray())
                            if (behaviour.enabled) behaviour.Send("OnTriggerStay", trigger);

            var behaviours = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).OrderBy(b => b.Order).ThenBy(b => b.GetInstanceID()).ToArray();
            foreach (var b in behaviours)
                if (!b.started && Running(b)) { b.started = true; b.Send("Start"); }
            // A coroutine started in this frame's Update next runs in the following frame.
            var waiting = coroutines.ToArray();
            foreach (var b in behaviours) if (Running(b)) b.Send("Update");
            foreach (var c in waiting)
                if (c.owner == null || !Running(c.owner) || !c.Step()) coroutines.Remove(c);
            foreach (var animator in Object.FindObjectsOfType<Animator>()) if (animator.enabled) animator.Evaluate();
            foreach (var b in behaviours) if (Running(b)) b.Send("LateUpdate");

            foreach (var obj in destroyQueue.ToArray()) if (obj is object) obj.DestroyNow();
            destroyQueue.Clear();
        }

        static bool Running(MonoBehaviour b) => b != null && b.enabled && b.gameObject.activeInHierarchy;

        // host side: a new scene; everything but assets and what DontDestroyOnLoad keeps goes
        public static void Reset()
        {
            foreach (var go in Object.live.OfType<GameObject>().Where(g => g.transform.parent is null && !g.asset && !g.kept).ToArray())
                go.DestroyNow();
            coroutines.Clear();
            destroyQueue.Clear();
        }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    [System.Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1, 1, 1);

        Vector3 ToLocal(Vector3 p) => Quaternion.Inverse(transform.rotation) * (p - (transform.position + transform.rotation * center));

        // Where a sphere of the radius, moving from origin along direction, meets the box grown by the radius.
        internal bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance, out Vector3 normal, out bool inside)
        {
            Vector3 o = ToLocal(origin), d = Quaternion.Inverse(transform.rotation) * direction;
            // Growing the box by the radius on every axis squares its corners, so a sphere passing
            // near an edge or corner hits sooner than in Unity's exact sweep.
            float[] p = { o.x, o.y, o.z }, v = { d.x, d.y, d.z }, half = { size.x / 2 + radius, size.y / 2 + radius, size.z / 2 + radius };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = 0;
            inside = true;
            for (int i = 0; i < 3; i++)
            {
                inside &= System.Math.Abs(p[i]) <= half[i];
                if (System.Math.Abs(v[i]) < 1e-9f)
                {
                    if (System.Math.Abs(p[i]) > half[i]) far = float.NegativeInfinity;
                    continue;
                }
                float t1 = (-half[i] - p[i]) / v[i], t2 = (half[i] - p[i]) / v[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; axis = i; }
                if (t2 < far) far = t2;
            }
            distance = near;
            var local = new Vector3(axis == 0 ? -System.Math.Sign(v[0]) : 0, axis == 1 ? -System.Math.Sign(v[1]) : 0, axis == 2 ? -System.Math.Sign(v[2]) : 0);
            normal = transform.rotation * local;
            return !inside && near <= far && near >= 0f;
        }

        internal float DistanceTo(Vector3 point)
        {
            Vector3 p = ToLocal(point);
            var outside = new Vector3(System.Math.Max(0, System.Math.Abs(p.x) - size.x / 2), System.Math.Max(0, System.Math.Abs(p.y) - size.y / 2), System.Math.Max(0, System.Math.Abs(p.z) - size.z / 2));
            return outside.magnitude;
        }
    }

    public class CharacterController : Collider
    {
        const float Skin = 0.01f;
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public float stepOffset { get; set; } = 0.3f;
        public Vector3 velocity { get; private set; }
        public bool isGrounded { get; private set; }

        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position, position = start;
            CollisionFlags flags = CollisionFlags.None;
            Vector3 sideways = new Vector3(motion.x, 0, motion.z);
            float length = sideways.magnitude, allowed = length;
            if (length > 1e-6f)
            {
                // The body's low and high spheres stop at the first solid box in the way.
                foreach (float up in new[] { stepOffset + radius, height - radius })
                    foreach (var hit in Physics.Cast(start + Vector3.up * up, radius, sideways / length, length + Skin, -1, QueryTriggerInteraction.Ignore, false, this))
                        if (hit.distance - Skin < allowed)
                        {
                            allowed = System.Math.Max(0f, hit.distance - Skin);
                            flags |= CollisionFlags.Sides;
                        }
                // The body stops at the first hit instead of sliding along the wall, as Unity's
                // controller does.
                position += sideways / length * allowed;
            }
            // Vertical motion is never tested against boxes overhead, so Move never returns
            // CollisionFlags.Above here.
            position.y += motion.y;
            // Settle on the ground beneath, stepping up at most stepOffset.
            float top = System.Math.Max(start.y, position.y) + stepOffset;
            var ground = Physics.Cast(new Vector3(position.x, top, position.z), 0f, Vector3.down, top - position.y + 0.05f, -1, QueryTriggerInteraction.Ignore, false, this);
            if (ground.Count > 0)
            {
                float groundY = ground[0].point.y;
                if (motion.y <= 0f || groundY > position.y)
                {
                    position.y = groundY;
                    flags |= CollisionFlags.Below;
                }
            }
            transform.position = position;
            velocity = (position - start) / Time.deltaTime;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }

        internal bool Touches(BoxCollider box)
        {
            Vector3 feet = transform.position;
            for (float up = radius; up <= height - radius + 1e-3f; up += System.Math.Max(0.05f, (height - 2 * radius) / 2))
                if (box.DistanceTo(feet + Vector3.up * up) <= radius) return true;
            return false;
        }
    }

    public static class Physics
    {
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignoredLayers.Add((layer1, layer2)); ignoredLayers.Add((layer2, layer1)); }
            else { ignoredLayers.Remove((layer1, layer2)); ignoredLayers.Remove((layer2, layer1)); }
        }

        /// <summary>
        /// Only box colliders take part in queries, so a character controller is never hit by a
        /// cast or overlap, unlike in Unity.
        /// </summary>
        static IEnumerable<BoxCollider> Boxes(int layerMask, QueryTriggerInteraction query, Collider mover) =>
            Object.FindObjectsOfType<BoxCollider>().Where(b => b.enabled && (layerMask & (1 << b.gameObject.layer)) != 0 &&
                !(b.isTrigger && query == QueryTriggerInteraction.Ignore) &&
                (mover is null || !b.transform.IsChildOf(mover.transform) && !b.isTrigger && !ignoredLayers.Contains((mover.gameObject.layer, b.gameObject.layer))));

        // Hits sorted nearest first; overlaps at the start only when asked, with point zero and distance 0.
        internal static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query, bool overlaps, Collider mover = null)
        {
            direction = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var box in Boxes(layerMask, query, mover))
            {
                if (box.Cast(origin, direction, radius, out float distance, out Vector3 normal, out bool inside) && distance <= maxDistance)
                    hits.Add(new RaycastHit { collider = box, distance = distance, normal = normal, point = origin + direction * distance - normal * radius });
                else if (inside && overlaps && (radius > 0f || box.DistanceTo(origin) <= 0f))
                    hits.Add(new RaycastHit { collider = box, normal = -direction });
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            First(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            First(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            int count = 0;
            foreach (var box in Boxes(layerMask, queryTriggerInteraction, null))
                if (count < results.Length && box.DistanceTo(position) <= radius) results[count++] = box;
            return count;
        }
    }
}
