// Stand-in for the Unity engine's physics step (gravity, resting on colliders, trigger enter and exit): not Unity.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace StandIn
{
    /// <summary>Runs after each FixedUpdate: moves the bodies and reports trigger overlaps.</summary>
    internal static class PhysicsWorld
    {
        private static bool hooked;
        private static HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

        internal static void Ensure()
        {
            if (hooked) return;
            hooked = true;
            Engine.PhysicsStep += Step;
            Engine.Resetting += () => touching.Clear();
        }

        private static void Step()
        {
            List<Component> all = Engine.SceneComponents(false).ToList();
            List<Collider> colliders = all.OfType<Collider>().Where(c => c.enabled).ToList();
            Dictionary<Collider, Rigidbody> body = colliders.ToDictionary(c => c, c => c.attachedRigidbody);
            Dictionary<Collider, Bounds> box = colliders.ToDictionary(c => c, c => c.bounds);
            foreach (Rigidbody rb in all.OfType<Rigidbody>())
                if (!rb.isKinematic) Move(rb, colliders.Where(c => body[c] == rb).ToList(), colliders, box);
            foreach (Collider c in colliders.Where(c => body[c] != null)) box[c] = c.bounds;
            Triggers(colliders, body, box);
        }

        /// <summary>Gravity, then the move by velocity; a body coming down onto a collider below its centre rests on its top.</summary>
        private static void Move(Rigidbody rb, List<Collider> attached, List<Collider> colliders, Dictionary<Collider, Bounds> box)
        {
            float dt = Time.fixedDeltaTime;
            Vector3 v = rb.velocity;
            if (rb.useGravity) v += Physics.gravity * dt;
            RigidbodyConstraints k = rb.constraints;
            if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            Vector3 step = v * dt;
            List<Collider> own = attached.Where(c => !c.isTrigger).ToList();
            // Only downward moves are checked against other colliders, using their bounds, and
            // drag is not applied. Unity's solver blocks movement in every direction, turns bodies
            // and damps velocity by drag.
            if (step.y < 0f && own.Count > 0)
            {
                Bounds body = box[own[0]];
                foreach (Collider c in own) body.Encapsulate(box[c]);
                float bottom = body.min.y, lowest = bottom + step.y;
                foreach (Collider c in colliders)
                {
                    if (c.isTrigger || attached.Contains(c)) continue;
                    Bounds b = box[c];
                    bool above = body.min.x + step.x < b.max.x && body.max.x + step.x > b.min.x && body.min.z + step.z < b.max.z && body.max.z + step.z > b.min.z;
                    if (above && (bottom >= b.max.y - 0.01f || body.center.y >= b.max.y) && lowest < b.max.y)
                    {
                        lowest = b.max.y;
                        v.y = 0f;
                    }
                }
                step.y = lowest - bottom;
            }
            rb.velocity = v;
            if (step != Vector3.zero) rb.position += step;
        }

        /// <summary>
        /// Only enter and exit are reported here. Unity also sends OnTriggerStay on each physics
        /// step while a pair keeps overlapping.
        /// </summary>
        private static void Triggers(List<Collider> colliders, Dictionary<Collider, Rigidbody> body, Dictionary<Collider, Bounds> box)
        {
            HashSet<KeyValuePair<Collider, Collider>> now = new HashSet<KeyValuePair<Collider, Collider>>();
            List<Collider> triggers = colliders.Where(c => c.isTrigger).ToList();
            foreach (Collider a in colliders.Where(c => body[c] != null))
                foreach (Collider t in a.isTrigger ? colliders : triggers)
                {
                    if (t == a || body[t] == body[a] || !box[a].Intersects(box[t])) continue;
                    KeyValuePair<Collider, Collider> pair = t.GetInstanceID() < a.GetInstanceID() ? new KeyValuePair<Collider, Collider>(t, a) : new KeyValuePair<Collider, Collider>(a, t);
                    if (now.Add(pair) && !touching.Contains(pair)) Send(pair, "OnTriggerEnter");
                }
            foreach (KeyValuePair<Collider, Collider> pair in touching.Where(p => !now.Contains(p)).ToList())
                if (Live(pair.Key) && Live(pair.Value)) Send(pair, "OnTriggerExit");
            touching = now;
        }

        private static bool Live(Collider c) { return c && c.enabled && c.gameObject.activeInHierarchy; }

        private static void Send(KeyValuePair<Collider, Collider> pair, string message)
        {
            To(pair.Key, pair.Value, message);
            if (pair.Key && pair.Value) To(pair.Value, pair.Key, message);
        }

        /// <summary>The message goes to the collider's object and to its body's object when that is another one.</summary>
        private static void To(Collider self, Collider other, string message)
        {
            Engine.SendToObject(self.gameObject, message, other);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) Engine.SendToObject(rb.gameObject, message, other);
        }
    }
}
