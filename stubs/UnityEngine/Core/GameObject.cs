// Stand-in for the Unity engine: GameObject, the holder of components in a scene. Written from how the game's scripts call it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle;
        private bool activeSelfValue = true;
        private Transform transformValue;

        public string tag = "Untagged";
        public int layer;

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneHandle = SceneManagement.SceneManager.CurrentHandle;
            EngineHost.gameObjects.Add(this);
            bool rect = components.Any(t => typeof(Transform).IsAssignableFrom(t));
            transformValue = rect ? (Transform)Activator.CreateInstance(components.First(t => typeof(Transform).IsAssignableFrom(t))) : new Transform();
            EngineHost.Attach(this, transformValue);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return transformValue; }
        }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transformValue.parent;
                return activeSelfValue && !isDestroyed && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
            {
                return;
            }
            bool before = activeInHierarchy;
            activeSelfValue = value;
            if (before != activeInHierarchy)
            {
                EngineHost.HierarchyActivationChanged(this);
            }
        }

        /// <summary>
        /// Unity raises an error when a tag that is not defined is set or compared; this stub
        /// compares the strings only, so any tag string is accepted and simply fails to match.
        /// </summary>
        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Unlike Unity, this stub does not check DisallowMultipleComponent, so a second component
        /// of such a type is added rather than refused.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                // A RectTransform takes the place of the plain Transform, keeping its place in the hierarchy.
                if (transformValue.GetType() != type)
                {
                    Transform replacement = (Transform)Activator.CreateInstance(type);
                    transformValue.MoveTo(replacement);
                    components[components.IndexOf(transformValue)] = replacement;
                    replacement.attachedTo = this;
                    EngineHost.ReplaceComponent(transformValue, replacement);
                    transformValue = replacement;
                }
                return transformValue;
            }
            Component component = (Component)Activator.CreateInstance(type);
            EngineHost.Attach(this, component);
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.isDestroyed);
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => c is T && !c.isDestroyed).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transformValue, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return;
            }
            found.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.children)
            {
                Collect(child, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transformValue; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            return PrimitiveFactory.Create(type);
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineHost.gameObjects)
            {
                if (go && go.activeInHierarchy && go.transform.parent == null)
                {
                    Transform hit = go.name == name ? go.transform : name.Contains('/') ? FindPath(go.transform, name) : FindDeep(go.transform, name);
                    if (hit != null && hit.gameObject.activeInHierarchy)
                    {
                        return hit.gameObject;
                    }
                }
            }
            return null;
        }

        private static Transform FindPath(Transform root, string path)
        {
            string[] parts = path.TrimStart('/').Split('/');
            return root.name == parts[0] ? root.Find(string.Join("/", parts.Skip(1))) : null;
        }

        private static Transform FindDeep(Transform t, string name)
        {
            foreach (Transform child in t.children)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    Transform hit = child.name == name ? child : FindDeep(child, name);
                    if (hit != null)
                    {
                        return hit;
                    }
                }
            }
            return null;
        }
    }
}
