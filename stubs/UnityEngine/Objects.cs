// A plain stand-in for the Unity engine (objects, hierarchy and player loop): it runs the scripts, it is not Unity.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Clones the original's GameObject with copies of its components under the parent, and
        /// calls Awake on the copies at once.
        /// </summary>
        public static T Instantiate<T>(T _original, Transform _parent) where T : Component
        {
            GameObject source = _original.gameObject;
            GameObject copy = new GameObject(source.name);
            copy.transform.SetParent(_parent);
            copy.transform.localPosition = source.transform.localPosition;
            T result = null;
            foreach (Component component in source.m_components)
            {
                Component clone = (Component) component.MemberwiseClone();
                clone.gameObject = copy;
                copy.m_components.Add(clone);
                if (component == _original)
                {
                    result = (T) clone;
                }
            }
            foreach (MonoBehaviour behaviour in copy.GetComponents<MonoBehaviour>())
            {
                PlayerLoop.Join(behaviour);
            }
            return result;
        }

        /// <summary>
        /// Takes a GameObject out of the hierarchy; its behaviours and its children's leave the loop.
        /// </summary>
        public static void Destroy(Object _object)
        {
            GameObject gameObject = (GameObject) _object;
            foreach (MonoBehaviour behaviour in gameObject.transform.GetComponentsInChildren<MonoBehaviour>())
            {
                behaviour.m_destroyed = true;
            }
            gameObject.transform.SetParent(null);
        }
    }

    public class GameObject : Object
    {
        public string name;
        public readonly Transform transform;
        internal readonly List<Component> m_components = new List<Component>();

        public GameObject(string _name)
        {
            name = _name;
            transform = new Transform { gameObject = this };
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            m_components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            T[] found = GetComponents<T>();
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetComponents<T>() where T : Component
        {
            return m_components.FindAll(_c => _c is T).ConvertAll(_c => (T) _c).ToArray();
        }

        /// <summary>
        /// Calls the named method, private too, on each behaviour that has it.
        /// </summary>
        public void SendMessage(string _methodName)
        {
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                behaviour.Call(_methodName);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        public string name { get { return gameObject.name; } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// The object's own components and those of all its descendants, in child order.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            List<T> found = new List<T>(gameObject.GetComponents<T>());
            foreach (Transform child in transform.m_children)
            {
                found.AddRange(child.GetComponentsInChildren<T>());
            }
            return found.ToArray();
        }
    }

    /// <summary>
    /// Position in a parent/children hierarchy: world = parent's position + local, with no
    /// rotation or scale.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Transform parent { get; private set; }
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public void SetParent(Transform _parent)
        {
            parent?.m_children.Remove(this);
            parent = _parent;
            parent?.m_children.Add(this);
        }

        public Vector3 InverseTransformPoint(Vector3 _position)
        {
            return _position - position;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool m_started;
        internal bool m_destroyed;

        internal void Call(string _methodName)
        {
            MethodInfo method = GetType().GetMethod(_methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[0], null);
            method?.Invoke(this, null);
        }
    }

    /// <summary>
    /// The engine's part of the frame: the host loads a scene's roots, then runs frames.
    /// </summary>
    public static class PlayerLoop
    {
        private static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();

        /// <summary>
        /// Replaces the loaded scene with these roots and calls Awake on every behaviour under them.
        /// </summary>
        public static void Load(params GameObject[] _roots)
        {
            s_behaviours = new List<MonoBehaviour>();
            List<MonoBehaviour> loaded = new List<MonoBehaviour>();
            foreach (GameObject root in _roots)
            {
                loaded.AddRange(root.transform.GetComponentsInChildren<MonoBehaviour>());
            }
            foreach (MonoBehaviour behaviour in loaded)
            {
                Join(behaviour);
            }
        }

        internal static void Join(MonoBehaviour _behaviour)
        {
            s_behaviours.Add(_behaviour);
            _behaviour.Call("Awake");
        }

        /// <summary>
        /// Sets Time.deltaTime, starts the behaviours that have not started, then updates them all.
        /// </summary>
        public static void RunFrame(float _deltaTime)
        {
            Time.deltaTime = _deltaTime;
            s_behaviours.RemoveAll(_b => _b.m_destroyed);
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                if (!behaviour.m_started && !behaviour.m_destroyed)
                {
                    behaviour.m_started = true;
                    behaviour.Call("Start");
                }
            }
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                if (!behaviour.m_destroyed)
                {
                    behaviour.Call("Update");
                }
            }
        }
    }
}
