// Stand-in for the Unity engine, not the engine: the base object, with a destroyed object
// comparing equal to null, the scene queries and destruction.
using System;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int lastInstanceId;
        readonly int instanceId = Interlocked.Increment(ref lastInstanceId);
        readonly int mainThreadId = Environment.CurrentManagedThreadId;
        volatile bool destroyed;

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public static bool operator ==(Object x, Object y)
        {
            return IsNull(x) ? IsNull(y) : !IsNull(y) && ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        /// <summary>
        /// Components of the active GameObjects in the scene, enabled or not.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.ActiveObjects().SelectMany(go => go.Components.OfType<T>()).ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Acts at once, as DestroyImmediate does.
        /// </summary>
        public static void Destroy(Object obj)
        {
            DestroyImmediate(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                // The engine destroys objects only on its main thread, here the one that made the
                // object: a finalizer's call throws.
                if (Environment.CurrentManagedThreadId != obj.mainThreadId)
                {
                    throw new InvalidOperationException("Destroy can only be called from the main thread.");
                }
                obj.Release();
            }
        }

        internal virtual void Release()
        {
            destroyed = true;
        }
    }

    public enum HideFlags
    {
        HideAndDontSave = 61,
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message, Object context)
        {
            Console.WriteLine("Warning: {0}", message);
        }

        public static void LogError(object message, Object context)
        {
            Console.Error.WriteLine("Error: {0}", message);
        }
    }

    public static class Application
    {
        /// <summary>
        /// Always false: the code runs as in a built player.
        /// </summary>
        public static bool isEditor
        {
            get { return false; }
        }
    }
}
