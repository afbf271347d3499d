// Stand-in for the engine's physics, audio, particle and animation components, written from what
// src/ calls. Physics is plain and real: colliders are boxes in world space (rotation is
// ignored), triggers overlap each fixed step, casts sweep a sphere along a ray, a CharacterController
// stops on solid colliders and a non-kinematic Rigidbody moves by its velocity. Sound, particles and
// animation clips are blank: they hold the state the code reads back and end at once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> made = new List<Collider>();
        public Collider() { made.Add(this); }
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }
        internal bool Live { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)));
        }
    }

    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    public class CharacterController : Collider
    {
        /// <summary>
        /// Unity's default center for a CharacterController is the origin, not one unit up. Its
        /// body there is a capsule, while here it is the box from WorldBounds.
        /// </summary>
        public Vector3 center = new Vector3(0f, 1f, 0f);
        public float radius = 0.5f;
        public float height = 2f;
        public float stepOffset = 0.3f;
        internal override Bounds WorldBounds() { return new Bounds(transform.TransformPoint(center), new Vector3(2f * radius, height, 2f * radius)); }

        /// <summary>Moves by motion in steps of half its radius (so it cannot pass through a collider),
        /// pushing out of every solid collider it is inside after each step.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled) return CollisionFlags.None;
            int steps = Math.Max(1, (int)Math.Ceiling(motion.magnitude / (radius * 0.5f)));
            CollisionFlags flags = CollisionFlags.None;
            for (int i = 0; i < steps; i++) flags |= Step(motion / steps);
            return flags;
        }

        CollisionFlags Step(Vector3 motion)
        {
            transform.position += motion;
            CollisionFlags flags = CollisionFlags.None;
            foreach (Collider c in Physics.All())
            {
                if (c == this || c.isTrigger || c.transform.IsChildOf(transform)) continue;
                Bounds me = WorldBounds(), other = c.WorldBounds();
                if (!me.Intersects(other)) continue;
                float up = other.max.y - me.min.y, down = me.max.y - other.min.y;
                float px = Math.Min(other.max.x - me.min.x, me.max.x - other.min.x);
                float pz = Math.Min(other.max.z - me.min.z, me.max.z - other.min.z);
                if (up <= stepOffset + 1e-4f || up <= Math.Min(px, pz)) { transform.position += new Vector3(0f, up, 0f); flags |= CollisionFlags.Below; }
                else if (down <= Math.Min(px, pz)) { transform.position -= new Vector3(0f, down, 0f); flags |= CollisionFlags.Above; }
                else if (px < pz) { transform.position += new Vector3(me.center.x < other.center.x ? -px : px, 0f, 0f); flags |= CollisionFlags.Sides; }
                else { transform.position += new Vector3(0f, 0f, me.center.z < other.center.z ? -pz : pz); flags |= CollisionFlags.Sides; }
            }
            return flags;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public bool useGravity = true;
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents { get { return size * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public bool Intersects(Bounds b)
        {
            return min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }
    public enum QueryTriggerInteraction { UseGlobal, Collide }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static List<Collider> All()
        {
            Collider.made.RemoveAll(c => c.destroyed);
            return Collider.made.Where(c => c.Live).ToList();
        }

        /// <summary>One fixed step: bodies move by their velocity, then trigger overlaps are sent.</summary>
        internal static void Simulate()
        {
            float dt = Time.deltaTime;
            foreach (GameObject go in Engine.objects)
                foreach (Component c in go.components)
                    if (c is Rigidbody rb && !rb.isKinematic && !rb.destroyed && go.activeInHierarchy)
                    {
                        if (rb.useGravity) rb.velocity += gravity * dt;
                        // Bodies pass straight through solid colliders and get no collision
                        // messages. Unity's physics would stop them and send OnCollisionEnter.
                        if (rb.velocity != Vector3.zero) rb.transform.position += rb.velocity * dt;
                    }

            List<Collider> all = All();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    // A pair needs no Rigidbody here. In Unity a trigger message needs a Rigidbody
                    // or CharacterController on at least one of the two colliders.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (a.transform.root == b.transform.root && a.attachedRigidbody == b.attachedRigidbody && a.attachedRigidbody != null) continue;
                    if (a.WorldBounds().Intersects(b.WorldBounds())) now.Add(Key(a, b));
                }
            foreach (var pair in now) Notify(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in touching.ToList())
                if (!now.Contains(pair)) Notify(pair, "OnTriggerExit");
            touching.Clear();
            touching.UnionWith(now.Where(pair => pair.Item1.Live && pair.Item2.Live)); // one turned off meanwhile enters anew
        }
        static (Collider, Collider) Key(Collider a, Collider b) { return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a); }
        static void Notify((Collider a, Collider b) pair, string message)
        {
            if (!pair.a.destroyed && !pair.b.destroyed && pair.a.gameObject.activeInHierarchy) Engine.Send(pair.a.gameObject, message, new object[] { pair.b });
            if (!pair.a.destroyed && !pair.b.destroyed && pair.b.gameObject.activeInHierarchy) Engine.Send(pair.b.gameObject, message, new object[] { pair.a });
        }

        /// <summary>The nearest collider on the masked layers that a sphere moved along the ray touches.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            bool hitTriggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            float best = float.MaxValue;
            foreach (Collider c in All())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !hitTriggers)) continue;
                Bounds b = c.WorldBounds();
                Vector3 min = b.min - Vector3.one * radius, max = b.max + Vector3.one * radius;
                // Because tmin starts at 0, a sphere that begins inside a box hits it at distance
                // 0, whereas Unity's SphereCast skips colliders the sphere starts out overlapping.
                // The box is also grown by the radius with square corners rather than the rounded
                // ones a real sphere sweep gives.
                float tmin = 0f, tmax = maxDistance;
                Vector3 normal = -dir;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++)
                {
                    float o = origin[axis], d = dir[axis];
                    if (Math.Abs(d) < 1e-8f) { if (o < min[axis] || o > max[axis]) miss = true; continue; }
                    float t1 = (min[axis] - o) / d, t2 = (max[axis] - o) / d;
                    float sign = -1f;
                    if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
                    if (t1 > tmin) { tmin = t1; normal = Vector3.zero; normal[axis] = sign; }
                    if (t2 < tmax) tmax = t2;
                    if (tmin > tmax) miss = true;
                }
                if (miss || tmin >= best) continue;
                best = tmin;
                hitInfo = new RaycastHit { distance = tmin, point = origin + dir * tmin - normal * radius, normal = normal, collider = c };
            }
            return best != float.MaxValue;
        }
    }

    // ---- audio ----
    public class AudioClip : Object { }
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float spatialBlend;
        bool playing;
        /// <summary>A blank clip ends at once unless it loops.</summary>
        public bool isPlaying { get { return playing && loop && clip != null; } }
        public void Play() { playing = true; }
        /// <summary>
        /// The delay is ignored here; Unity starts the clip only after delay seconds.
        /// </summary>
        public void PlayDelayed(float delay) { playing = true; }
        public void Stop() { playing = false; }
    }

    // ---- particles ----
    public class ParticleSystem : Component
    {
        /// <summary>
        /// These stay false and 0 even after Play, whereas a playing Unity system emits and counts
        /// its particles.
        /// </summary>
        public bool isEmitting { get { return false; } }
        public int particleCount { get { return 0; } }
        public void Play(bool withChildren = true) { }
        public void Stop(bool withChildren = true) { }
        /// <summary>A blank system has no particles, so it is never alive.</summary>
        public bool IsAlive(bool withChildren = true) { return false; }
    }

    // ---- animation ----
    /// <summary>Blank clips have length 0, so Play ends at once.</summary>
    public class Animation : Behaviour
    {
        public bool isPlaying { get { return false; } }
        public bool Play(string animation) { return true; }
        public void CrossFade(string animation, float fadeLength = 0.3f) { }
        public bool IsPlaying(string name) { return false; }
        public void Stop() { }
    }
    public struct AnimatorStateInfo
    {
        public float length { get { return 0f; } }
    }
    public class Animator : Behaviour
    {
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
    }
}
