// A plain stand-in for the Unity engine's 2D physics, animator and text mesh, written from the calls
// in src/: axis-aligned boxes that are not scaled, gravity, solid contact and trigger enter.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1f;
        public float gravityScale = 1f;
        public void AddForce(Vector2 force) => velocity += force * (Time.fixedDeltaTime / mass);
    }

    // An axis-aligned box of its size around the object's position.
    public class Collider2D : Component
    {
        public Vector2 size = new Vector2(1f, 1f);
        public bool isTrigger;

        public Bounds bounds
        {
            get
            {
                Vector3 half = size * 0.5f;
                return new Bounds { min = transform.position - half, max = transform.position + half };
            }
        }
    }

    public class BoxCollider2D : Collider2D { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        internal static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        static List<Collider2D> Colliders(List<GameObject> active) => active.Select(g => g.GetComponent<Collider2D>()).Where(c => c != null).ToList();

        static bool Overlap(Bounds a, Bounds b) => a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;

        // The nearest active collider on a layer in the mask that the segment crosses.
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask)
        {
            var hit = new RaycastHit2D();
            float nearest = float.MaxValue;
            foreach (Collider2D c in Colliders(Engine.Active()))
            {
                Bounds b = c.bounds;
                float enter = 0f, leave = 1f;
                if ((layerMask >> c.gameObject.layer & 1) != 0
                    && Clip(start.x, end.x - start.x, b.min.x, b.max.x, ref enter, ref leave)
                    && Clip(start.y, end.y - start.y, b.min.y, b.max.y, ref enter, ref leave)
                    && enter < nearest)
                {
                    nearest = enter;
                    hit.collider = c;
                }
            }
            return hit;
        }

        // Narrows [enter, leave], the part of the segment inside the slab from low to high on one axis.
        static bool Clip(float from, float delta, float low, float high, ref float enter, ref float leave)
        {
            if (delta == 0f)
                return from >= low && from <= high;
            float a = (low - from) / delta, b = (high - from) / delta;
            enter = System.Math.Max(enter, System.Math.Min(a, b));
            leave = System.Math.Min(leave, System.Math.Max(a, b));
            return enter <= leave;
        }

        // Moves the bodies, pushes solid ones out of solid boxes, and sends OnTriggerEnter2D to both
        // objects of each pair that starts to overlap, where one box is a trigger and one has a body.
        internal static void Step()
        {
            List<GameObject> active = Engine.Active();
            List<Collider2D> colliders = Colliders(active);
            foreach (Rigidbody2D body in active.Select(g => g.rigidbody2D).Where(r => r != null))
            {
                body.velocity += new Vector2(0f, -9.81f * body.gravityScale * Time.fixedDeltaTime);
                body.transform.position += (Vector3)(body.velocity * Time.fixedDeltaTime);
                Collider2D box = body.collider2D;
                if (box == null || box.isTrigger)
                    continue;
                foreach (Collider2D other in colliders)
                {
                    Bounds a = box.bounds, o = other.bounds;
                    if (other == box || other.isTrigger || !Overlap(a, o))
                        continue;
                    float dx = a.max.x - o.min.x < o.max.x - a.min.x ? o.min.x - a.max.x : o.max.x - a.min.x;
                    float dy = a.max.y - o.min.y < o.max.y - a.min.y ? o.min.y - a.max.y : o.max.y - a.min.y;
                    if (System.Math.Abs(dx) < System.Math.Abs(dy))
                    {
                        body.transform.position += new Vector3(dx, 0f, 0f);
                        body.velocity.x = 0f;
                    }
                    else
                    {
                        body.transform.position += new Vector3(0f, dy, 0f);
                        body.velocity.y = 0f;
                    }
                }
            }
            var now = new HashSet<(Collider2D, Collider2D)>();
            var entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && (a.rigidbody2D != null || b.rigidbody2D != null) && Overlap(a.bounds, b.bounds))
                    {
                        now.Add((a, b));
                        now.Add((b, a));
                        if (!touching.Contains((a, b)))
                            entered.Add((a, b));
                    }
                }
            touching = now;
            foreach ((Collider2D a, Collider2D b) in entered)
            {
                Engine.Send(a.gameObject, "OnTriggerEnter2D", b);
                Engine.Send(b.gameObject, "OnTriggerEnter2D", a);
            }
        }
    }

    // A bool that changes value starts a short transition.
    public class Animator : Component
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        float transitionEnd = -1f;

        public void SetBool(string name, bool value)
        {
            if (bools.GetValueOrDefault(name) != value)
                transitionEnd = Time.time + 0.1f;
            bools[name] = value;
        }

        public bool GetBool(string name) => bools.GetValueOrDefault(name);

        public bool IsInTransition(int layerIndex) => Time.time < transitionEnd;
    }

    public class TextMesh : Component
    {
        public string text;
    }
}
