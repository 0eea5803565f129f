// A plain stand-in for the Unity engine: objects, components and transforms, written from the calls in src/.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Destroyed objects here still differ from null, unlike Unity, whose == treats a destroyed
    /// object as null.
    /// </summary>
    public class Object
    {
        public string name;

        // Copies the object with its children and components; a field that points into the copied
        // hierarchy points at the copy, other references stay. The copy is active, at the scene's root.
        public static Object Instantiate(Object original)
        {
            var map = new Dictionary<Object, Object>();
            // Only a GameObject can be copied, unlike Unity, which also takes a component and
            // returns the copy's matching component. The copy also keeps the original's name,
            // where Unity adds (Clone).
            Transform copy = Clone(((GameObject)original).transform, map);
            foreach (Object c in map.Values.OfType<Component>())
                for (var type = c.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = f.GetValue(c);
                        if (value is Object o && map.TryGetValue(o, out Object mapped))
                            f.SetValue(c, mapped);
                        else if (value is Object[] items)
                        {
                            items = (Object[])items.Clone();
                            for (int i = 0; i < items.Length; i++)
                                if (items[i] != null && map.TryGetValue(items[i], out Object m))
                                    items[i] = m;
                            f.SetValue(c, items);
                        }
                    }
            copy.parentT = null;
            Engine.roots.Add(copy);
            // Unity gives the copy the original's active state instead.
            copy.gameObject.SetActive(true);
            return copy.gameObject;
        }

        static Transform Clone(Transform t, Dictionary<Object, Object> map)
        {
            var g = (GameObject)t.gameObject.MemberwiseClone();
            map[t.gameObject] = g;
            g.components = t.gameObject.components.Select(c => (Component)(map[c] = (Object)c.MemberwiseClone())).ToList();
            foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>())
                b.started = false;
            g.transform.children = t.children.Select(child => Clone(child, map)).ToList();
            return g.transform;
        }

        // Takes the object and its children out of the scene at the end of the frame.
        public static void Destroy(Object obj) => Engine.doomed.Add((GameObject)obj);
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Engine.roots.Add(AddComponent<Transform>());
        }

        public Transform transform => (Transform)components[0];
        public Rigidbody2D rigidbody2D => GetComponent<Rigidbody2D>();
        /// <summary>
        /// Only the flag changes; Unity also calls OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) => active = value;
        /// <summary>
        /// A method that no script has is ignored, where Unity's default logs an error for a
        /// message with no receiver.
        /// </summary>
        public void SendMessage(string methodName) => Engine.Send(this, methodName);

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found)
                    return found;
            return default;
        }

        // An active object of the scene by name.
        public static GameObject Find(string name) => Engine.Active().FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public Rigidbody2D rigidbody2D => gameObject.rigidbody2D;
        public Collider2D collider2D => GetComponent<Collider2D>();
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    // Position is the parent's position plus localPosition, with no rotation or scale in it.
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.position + localPosition;
            set => localPosition = parentT == null ? value : value - parentT.position;
        }

        // Setting the parent keeps the world position.
        public Transform parent
        {
            get => parentT;
            set
            {
                Vector3 world = position;
                Siblings.Remove(this);
                parentT = value;
                Siblings.Add(this);
                position = world;
            }
        }

        internal List<Transform> Siblings => parentT == null ? Engine.roots : parentT.children;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
    }
}
