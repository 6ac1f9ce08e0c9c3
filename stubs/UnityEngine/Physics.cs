// Plain stand-in for the Unity engine: cameras, box colliders and rays against their axis-aligned boxes.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Camera.main here takes no notice of tags, unlike Unity, which returns the first enabled
    /// camera tagged MainCamera.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        // The first enabled camera in an active object.
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal Bounds WorldBounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int bits) => new LayerMask { value = bits };
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask, queriesHitTriggers);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Count > 0;
        }

        // Hits in scene order, not by distance; at most results.Length.
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            bool triggers = queryTriggerInteraction == QueryTriggerInteraction.UseGlobal
                ? queriesHitTriggers : queryTriggerInteraction == QueryTriggerInteraction.Collide;
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask, triggers);
            int count = Mathf.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = hits[i];
            return count;
        }

        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, bool triggers)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            // Only BoxCollider components are tested, whereas Unity casts against every kind of
            // collider.
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if ((layerMask & (1 << box.gameObject.layer)) == 0 || (box.isTrigger && !triggers)) continue;
                if (Enter(origin, dir, box.WorldBounds, out float distance) && distance <= maxDistance)
                    hits.Add(new RaycastHit { collider = box, distance = distance, point = origin + dir * distance });
            }
            return hits;
        }

        // Slab test. A ray that starts inside a box does not hit it, as in the engine.
        private static bool Enter(Vector3 o, Vector3 d, Bounds b, out float enter)
        {
            enter = 0f;
            float near = float.MinValue, far = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float min = b.min[axis], max = b.max[axis], start = o[axis], step = d[axis];
                if (Mathf.Abs(step) < 1e-7f)
                {
                    if (start < min || start > max) return false;
                    continue;
                }
                float t1 = (min - start) / step, t2 = (max - start) / step;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            if (near > far || near < 0f) return false;
            enter = near;
            return true;
        }
    }
}
