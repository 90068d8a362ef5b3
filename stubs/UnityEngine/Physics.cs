// Stand-in for the game engine's physics: plain sphere physics written from the calls in src/.
// Every collider is a sphere; one with no Rigidbody on its object is static.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public float radius = 0.5f;
    }

    public class Collision
    {
        public Rigidbody rigidbody;
        public Vector3 impulse;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    public static class LayerMask
    {
        public static int GetMask(params string[] layerNames)
        {
            // Any name but Default adds nothing to the mask here, unlike Unity, which sets the bit
            // of each named layer.
            return layerNames.Contains("Default") ? 1 : 0;
        }
    }

    public static class Physics
    {
        private static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
            ignored.Add((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));
        }

        private static List<Collider> Colliders()
        {
            return Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Collider>()).Where(c => c != null && c.enabled).ToList();
        }

        /// <summary>
        /// The nearest collider on a layer of layerMask that the swept sphere reaches within maxDistance,
        /// not one it starts in.
        /// </summary>
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask = -1)
        {
            hitInfo = new RaycastHit { distance = maxDistance };
            bool found = false;
            foreach (Collider c in Colliders())
            {
                Vector3 center = c.transform.position;
                Vector3 offset = ray.origin - center;
                float reach = radius + c.radius;
                float inside = offset.sqrMagnitude - reach * reach;
                float along = Vector3.Dot(offset, ray.direction);
                float disc = along * along - inside;
                if (inside <= 0 || along >= 0 || disc < 0 || (layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                float distance = -along - (float)Math.Sqrt(disc);
                if (distance <= hitInfo.distance)
                {
                    Vector3 normal = (ray.GetPoint(distance) - center).normalized;
                    hitInfo = new RaycastHit { point = center + normal * c.radius, normal = normal, distance = distance };
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Sends OnCollisionEnter to both objects of each pair that has just begun to overlap.
        /// </summary>
        internal static void Simulate()
        {
            List<Collider> colliders = Colliders();
            var now = new HashSet<(Collider, Collider)>();
            Rigidbody[] bodies = colliders.Select(c => c.GetComponent<Rigidbody>()).ToArray();
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider a = colliders[i];
                Rigidbody bodyA = bodies[i];
                int layerA = a.gameObject.layer;
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider b = colliders[j];
                    Rigidbody bodyB = bodies[j];
                    int layerB = b.gameObject.layer;
                    Vector3 apart = a.transform.position - b.transform.position;
                    if ((bodyA == null && bodyB == null) || ignored.Contains((Math.Min(layerA, layerB), Math.Max(layerA, layerB)))
                        || apart.magnitude >= a.radius + b.radius || !a.enabled || !b.enabled
                        || !a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    now.Add((a, b));
                    if (!touching.Contains((a, b)))
                    {
                        // Only OnCollisionEnter is sent, overlapping bodies are never pushed
                        // apart, and impulse is just the unit direction from the other centre.
                        // Unity also sends stay and exit messages, resolves the overlap and gives
                        // the contact's actual impulse.
                        a.gameObject.Send("OnCollisionEnter", new Collision { rigidbody = bodyB, impulse = apart.normalized });
                        b.gameObject.Send("OnCollisionEnter", new Collision { rigidbody = bodyA, impulse = -apart.normalized });
                    }
                }
            }
            touching = now;
        }

        internal static void Clear()
        {
            ignored.Clear();
            touching.Clear();
        }
    }
}
