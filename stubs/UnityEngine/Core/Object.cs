// Stand-in for the Unity engine: Object, the base of everything the engine owns. Written from how the game's scripts call it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }

    public enum FindObjectsSortMode { None }

    [Flags]
    public enum HideFlags { DontSave = 52 }

    public class Object
    {
        private static int nextId = 1;
        private readonly int instanceId = nextId++;
        private string objectName = "";

        public HideFlags hideFlags { get; set; }

        // Set once the engine has destroyed the object; from then on it compares equal to null.
        internal bool isDestroyed;

        /// <summary>
        /// Reading or setting the name of a destroyed object works here, while Unity throws for a
        /// destroyed object.
        /// </summary>
        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && isDestroyed;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public static implicit operator bool(Object o)
        {
            return o is not null && !o.isDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.isDestroyed;
            bool bNull = b is null || b.isDestroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (obj)
            {
                EngineHost.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                EngineHost.DestroyNow(obj);
            }
        }

        /// <summary>
        /// Unity applies DontDestroyOnLoad only to root objects and warns otherwise, whereas this
        /// stub moves the whole hierarchy by marking the root of whatever object it is given.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.sceneHandle = SceneManagement.SceneManager.DontDestroyHandle;
            }
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        }

        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            return Find<T>(findObjectsInactive).FirstOrDefault();
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return Find<T>(findObjectsInactive).ToArray();
        }

        private static IEnumerable<T> Find<T>(FindObjectsInactive inactive) where T : Object
        {
            bool all = inactive == FindObjectsInactive.Include;
            if (typeof(GameObject).IsAssignableFrom(typeof(T)))
            {
                return EngineHost.gameObjects.Where(g => g && (all || g.activeInHierarchy)).Cast<T>();
            }
            return EngineHost.All<Component>().Where(c => (all || c.gameObject.activeInHierarchy) && c is T).Cast<T>();
        }
    }
}
