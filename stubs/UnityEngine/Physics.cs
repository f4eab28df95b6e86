// Stand-in for UnityEngine.Physics: plain physics run at each fixed step (gravity integration, AABB push-out
// between colliders, collision and trigger messages) and the ray, sphere and overlap queries against the
// colliders' shapes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        internal static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        internal static readonly List<Collider> s_Colliders = new List<Collider>();
        private static Dictionary<(Collider, Collider), Contact> s_Contacts = new Dictionary<(Collider, Collider), Contact>();
        private static HashSet<(Collider, Collider)> s_Triggers = new HashSet<(Collider, Collider)>();

        private sealed class Contact { public Vector3 point, normal, relVel; public float separation; }

        /// <summary>An active collider with its body and bounds, taken once per step.</summary>
        private sealed class Entry { public Collider collider; public Rigidbody body; public Bounds bounds; public bool dynamic; }

        private static Entry[] Snapshot()
        {
            var list = new List<Entry>();
            foreach (Collider c in s_Colliders)
            {
                if (!c.Active) continue;
                Rigidbody rb = c.attachedRigidbody;
                list.Add(new Entry { collider = c, body = rb, bounds = c.bounds, dynamic = rb != null && !rb.isKinematic && rb.detectCollisions && rb.Simulated });
            }
            return list.ToArray();
        }

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        public static bool autoSyncTransforms { get; set; }
        public static float defaultContactOffset { get; set; } = 0.01f;
        public static float bounceThreshold { get; set; } = 2f;
        public static int defaultSolverIterations { get; set; } = 6;

        /// <summary>
        /// Does nothing here. Each step reads colliders' bounds straight from their transforms,
        /// while Unity uses this call to copy pending transform changes into its physics scene.
        /// </summary>
        public static void SyncTransforms() { }

        internal static void ResetWorld()
        {
            s_Bodies.Clear(); s_Colliders.Clear();
            s_Contacts.Clear(); s_Triggers.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
            queriesHitTriggers = true;
        }

        private static (Collider, Collider) Key(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        // ---- simulation ----

        /// <summary>Advances the physics world by <paramref name="step"/> seconds (EngineLoop calls it each fixed step).</summary>
        public static void Simulate(float step)
        {
            foreach (Rigidbody rb in s_Bodies.ToArray())
            {
                if (!rb.Simulated) continue;
                Vector3 dv = rb.m_PendingVelocity + rb.m_PendingAccel * step;
                rb.m_PendingVelocity = rb.m_PendingAccel = Vector3.zero;
                if (rb.isKinematic) continue;
                Vector3 v = rb.linearVelocity + dv;
                if (rb.useGravity) v += gravity * step;
                if (rb.linearDamping > 0f) v *= 1f / (1f + rb.linearDamping * step);
                RigidbodyConstraints k = rb.constraints;
                if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
                if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
                if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
                rb.linearVelocity = v;
                rb.transform.position += v * step;
                Vector3 w = rb.angularVelocity;
                // Only a full FreezeRotation stops spinning. FreezeRotationX, Y or Z set alone are
                // ignored, while Unity locks each axis on its own.
                if ((k & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation) w = Vector3.zero;
                if (w.sqrMagnitude > 1e-10f)
                {
                    rb.transform.rotation = Quaternion.AngleAxis(w.magnitude * step * Mathf.Rad2Deg, w) * rb.transform.rotation;
                    rb.angularVelocity = w * (1f / (1f + rb.angularDamping * step));
                }
            }

            Entry[] world = Snapshot();
            var contacts = new Dictionary<(Collider, Collider), Contact>();
            // Always runs four push-out passes, whatever defaultSolverIterations holds. Unity's
            // solver takes its iteration count from the body or that default.
            for (int iteration = 0; iteration < 4; iteration++) Resolve(world, contacts);
            foreach (Entry e in world) if (e.dynamic) e.bounds = e.collider.bounds;
            var triggers = FindTriggers(world);
            SendCollisionMessages(contacts);
            SendTriggerMessages(triggers);
        }

        private static void Resolve(Entry[] world, Dictionary<(Collider, Collider), Contact> contacts)
        {
            const float skin = 0.002f;
            foreach (Entry ea in world)
            {
                if (!ea.dynamic || ea.collider.isTrigger) continue;
                Collider a = ea.collider;
                Rigidbody ra = ea.body;
                foreach (Entry eb in world)
                {
                    Collider b = eb.collider;
                    Rigidbody rbb = eb.body;
                    if (ReferenceEquals(eb, ea) || b.isTrigger || ReferenceEquals(rbb, ra) || (rbb != null && !rbb.detectCollisions)) continue;
                    // Each dynamic pair is handled once, from the collider with the lower id.
                    if (eb.dynamic && a.GetInstanceID() > b.GetInstanceID()) continue;
                    // Overlap is measured between axis-aligned bounds. A rotated box therefore
                    // collides as the larger box that encloses it, while Unity tests the real
                    // oriented shape. Spheres and capsules are only trimmed afterwards by
                    // ShapesTouch.
                    Bounds ba = a.bounds, bb = eb.dynamic ? b.bounds : eb.bounds;
                    if (!Penetration(ba, bb, out Vector3 n, out float depth) || depth < -skin) continue;
                    if (!ShapesTouch(a, b, ba, bb, skin)) continue;
                    Vector3 rel = ra.linearVelocity - (rbb != null ? rbb.linearVelocity : Vector3.zero);
                    if (depth > 0f)
                    {
                        float share = eb.dynamic ? rbb.mass / (ra.mass + rbb.mass) : 1f;
                        ra.transform.position += n * (depth * share);
                        if (eb.dynamic) rbb.transform.position -= n * (depth * (1f - share));
                    }
                    float rn = Vector3.Dot(rel, n);
                    // Only the approaching part of the velocity along the normal is removed or
                    // traded by mass. Nothing here applies bounciness, bounceThreshold or
                    // friction, while Unity uses the colliders' physic materials for both.
                    if (rn < 0f)
                    {
                        if (eb.dynamic)
                        {
                            float j = -rn / (1f / ra.mass + 1f / rbb.mass);
                            ra.linearVelocity += n * (j / ra.mass);
                            rbb.linearVelocity -= n * (j / rbb.mass);
                        }
                        else ra.linearVelocity -= n * rn;
                    }
                    var key = Key(a, b);
                    if (!contacts.ContainsKey(key))
                    {
                        // The normal is stored pointing from the second collider of the key towards the first.
                        bool first = ReferenceEquals(key.Item1, a);
                        contacts[key] = new Contact { point = b.ClosestPoint(ba.center), normal = first ? n : -n, relVel = first ? rel : -rel, separation = -MathF.Max(depth, 0f) };
                    }
                }
            }
        }

        /// <summary>Minimum push (normal from b towards a, depth &gt; 0 when overlapping) between two boxes.</summary>
        private static bool Penetration(Bounds a, Bounds b, out Vector3 normal, out float depth)
        {
            normal = Vector3.up; depth = float.PositiveInfinity;
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            float bestScore = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float pushPos = bmax[i] - amin[i], pushNeg = amax[i] - bmin[i];
                if (pushPos < -0.01f || pushNeg < -0.01f) return false;
                float d = MathF.Min(pushPos, pushNeg);
                // Prefer the vertical axis on near-ties so bodies rest on floors instead of sliding off their edges.
                float score = i == 1 ? d * 0.9f : d;
                if (score >= bestScore) continue;
                bestScore = score;
                depth = d;
                normal = Vector3.zero;
                normal[i] = pushPos < pushNeg ? 1f : -1f;
            }
            return true;
        }

        private static bool ShapesTouch(Collider a, Collider b, Bounds ba, Bounds bb, float skin)
        {
            // Boxes touch by their boxes; round shapes are checked against the other's closest point.
            if (a is SphereCollider || a is CapsuleCollider)
            {
                Vector3 q = b.ClosestPoint(ba.center);
                if ((a.ClosestPoint(q) - q).magnitude > skin + 0.01f) return false;
            }
            if (b is SphereCollider || b is CapsuleCollider)
            {
                Vector3 q = a.ClosestPoint(bb.center);
                if ((b.ClosestPoint(q) - q).magnitude > skin + 0.01f) return false;
            }
            return true;
        }

        private static HashSet<(Collider, Collider)> FindTriggers(Entry[] world)
        {
            var set = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < world.Length; i++)
                for (int j = i + 1; j < world.Length; j++)
                {
                    Entry ea = world[i], eb = world[j];
                    Collider a = ea.collider, b = eb.collider;
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if ((ea.body == null && eb.body == null) || (ea.body != null && ReferenceEquals(ea.body, eb.body))) continue;
                    if (!ea.bounds.Intersects(eb.bounds) || !ShapesTouch(a, b, ea.bounds, eb.bounds, 0f)) continue;
                    set.Add(Key(a, b));
                }
            return set;
        }

        private static void SendCollisionMessages(Dictionary<(Collider, Collider), Contact> now)
        {
            var before = s_Contacts;
            s_Contacts = now;
            foreach (var kv in now)
                SendCollision(kv.Key, kv.Value, before.ContainsKey(kv.Key) ? "OnCollisionStay" : "OnCollisionEnter");
            foreach (var kv in before)
                if (!now.ContainsKey(kv.Key) && kv.Key.Item1.Active && kv.Key.Item2.Active) SendCollision(kv.Key, kv.Value, "OnCollisionExit");
        }

        private static void SendCollision((Collider, Collider) key, Contact c, string message)
        {
            (Collider a, Collider b) = key;
            var onA = new Collision { collider = b, rigidbody = b.attachedRigidbody, relativeVelocity = c.relVel };
            // Each Collision carries exactly one contact point, taken from the first pass that
            // found the pair. Unity may report several points per contact.
            onA.m_Contacts = new[] { new ContactPoint { point = c.point, normal = c.normal, thisCollider = a, otherCollider = b, separation = c.separation } };
            var onB = new Collision { collider = a, rigidbody = a.attachedRigidbody, relativeVelocity = -c.relVel };
            onB.m_Contacts = new[] { new ContactPoint { point = c.point, normal = -c.normal, thisCollider = b, otherCollider = a, separation = c.separation } };
            Deliver(a, message, onA);
            Deliver(b, message, onB);
        }

        private static void SendTriggerMessages(HashSet<(Collider, Collider)> now)
        {
            var before = s_Triggers;
            s_Triggers = now;
            foreach (var k in now)
            {
                string m = before.Contains(k) ? "OnTriggerStay" : "OnTriggerEnter";
                Deliver(k.Item1, m, k.Item2);
                Deliver(k.Item2, m, k.Item1);
            }
            foreach (var k in before)
                if (!now.Contains(k) && k.Item1.Active && k.Item2.Active)
                {
                    Deliver(k.Item1, "OnTriggerExit", k.Item2);
                    Deliver(k.Item2, "OnTriggerExit", k.Item1);
                }
        }

        /// <summary>Sends a physics message to the collider's object and, when different, to its rigidbody's object.</summary>
        private static void Deliver(Collider self, string message, object arg)
        {
            if (!self.Active) return;
            GameObject own = self.gameObject;
            Rigidbody rb = self.attachedRigidbody;
            SendTo(own, message, arg);
            if (rb != null && !ReferenceEquals(rb.gameObject, own)) SendTo(rb.gameObject, message, arg);
        }

        private static void SendTo(GameObject go, string message, object arg)
        {
            foreach (Component c in go.m_Components.ToArray())
                // As in Unity, disabled behaviours get physics messages too (so they can turn themselves on).
                if (c is MonoBehaviour mb && !mb.destroyed && mb.m_Awakened) EngineLoop.CallMessage(mb, message, arg);
        }

        // ---- queries ----

        private static bool Accept(Collider c, int mask, QueryTriggerInteraction q)
        {
            if (!c.Active || (mask & (1 << (c.gameObject.layer & 31))) == 0) return false;
            if (!c.isTrigger) return true;
            return q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        }

        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            if (d.sqrMagnitude < 1e-12f) return hits;
            foreach (Collider c in s_Colliders.ToArray())
            {
                if (!Accept(c, mask, q) || !c.RaycastShape(origin, d, maxDistance, radius, out float t, out Vector3 n)) continue;
                hits.Add(new RaycastHit { distance = t, normal = n, point = origin + d * t - n * radius, collider = c });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        private static bool First(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        private static int Fill<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), results);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction), results);
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Swept capsule approximated by spheres along its axis.
            var all = new List<RaycastHit>();
            // Five spheres are swept at quarter steps along the axis. When the axis is long
            // compared with the radius, a thin collider lying between two of these spheres is
            // missed, while Unity sweeps the exact capsule.
            for (int i = 0; i <= 4; i++)
                all.AddRange(Cast(Vector3.Lerp(point1, point2, i / 4f), direction, radius, maxDistance, layerMask, queryTriggerInteraction));
            all.Sort((x, y) => x.distance.CompareTo(y.distance));
            return First(all, out hitInfo);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, (end - start).magnitude, layerMask, queryTriggerInteraction);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

        private static List<Collider> Overlap(Vector3 p, float r, int mask, QueryTriggerInteraction q) =>
            s_Colliders.Where(c => Accept(c, mask, q) && (c.ClosestPoint(p) - p).sqrMagnitude <= r * r).ToList();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(position, radius, layerMask, queryTriggerInteraction).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Overlap(position, radius, layerMask, queryTriggerInteraction), results);
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(position, radius, layerMask, queryTriggerInteraction).Count > 0;
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Quaternion r = orientation.w == 0f && orientation.x == 0f && orientation.y == 0f && orientation.z == 0f ? Quaternion.identity : orientation;
            Quaternion inv = Quaternion.Inverse(r);
            return s_Colliders.Where(c =>
            {
                if (!Accept(c, layerMask, queryTriggerInteraction)) return false;
                // A collider counts only when its point nearest the box centre falls inside the
                // box, while Unity tests true overlap. For example, with half extents (10, 1, 1)
                // at the origin, a sphere of radius 2 at (9.5, 3, 0) reaches (9.5, 1, 0) inside
                // the box. Its point nearest the centre lies near (7.6, 2.4, 0), outside the box,
                // so it is missed.
                Vector3 l = inv * (c.ClosestPoint(center) - center);
                return MathF.Abs(l.x) <= halfExtents.x + 1e-4f && MathF.Abs(l.y) <= halfExtents.y + 1e-4f && MathF.Abs(l.z) <= halfExtents.z + 1e-4f;
            }).ToArray();
        }
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            OverlapBox(center, halfExtents, orientation, layerMask, queryTriggerInteraction).Length > 0;
    }
}
