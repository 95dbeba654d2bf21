// Stand-in for the Unity engine, not the engine: one static scene of GameObjects and their
// components, with OnEnable, OnDisable and OnDestroy sent by name as the engine sends them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> scene = new List<GameObject>();

        internal readonly List<Component> Components = new List<Component>();

        public GameObject()
        {
            name = "New Game Object";
            activeSelf = true;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; }

        internal static List<GameObject> ActiveObjects()
        {
            return scene.Where(go => go.activeSelf).ToList();
        }

        public void SetActive(bool value)
        {
            if (activeSelf != value)
            {
                activeSelf = value;
                foreach (var behaviour in Components.OfType<Behaviour>().Where(b => b.enabled).ToList())
                {
                    behaviour.SendMessage(value ? "OnEnable" : "OnDisable");
                }
            }
        }

        /// <summary>
        /// Only OnEnable is sent here. Unity's AddComponent also calls Awake first and adds the
        /// components named by RequireComponent, which this stub ignores.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var component = Activator.CreateInstance<T>();
            component.gameObject = this;
            Components.Add(component);
            var behaviour = component as Behaviour;
            if (behaviour != null && behaviour.isActiveAndEnabled)
            {
                behaviour.SendMessage("OnEnable");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        internal override void Release()
        {
            scene.Remove(this);
            DestroyComponents(Components.ToList());
            base.Release();
        }

        /// <summary>
        /// OnDisable to the enabled behaviours, then OnDestroy to all of them.
        /// </summary>
        internal static void DestroyComponents(List<Component> components)
        {
            var behaviours = components.OfType<Behaviour>().ToList();
            foreach (var behaviour in behaviours.Where(b => b.isActiveAndEnabled))
            {
                behaviour.SendMessage("OnDisable");
            }
            foreach (var behaviour in behaviours)
            {
                behaviour.SendMessage("OnDestroy");
            }
            foreach (var component in components)
            {
                component.gameObject.Components.Remove(component);
                component.MarkDestroyed();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal override void Release()
        {
            GameObject.DestroyComponents(new List<Component> { this });
        }

        internal void MarkDestroyed()
        {
            base.Release();
        }
    }

    public sealed class Transform : Component
    {
        /// <summary>
        /// Setting parent only stores it and builds no hierarchy, so unlike in Unity, deactivating
        /// or destroying an object doesn't reach its children.
        /// </summary>
        public Transform parent { get; set; }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    if (gameObject.activeSelf)
                    {
                        SendMessage(value ? "OnEnable" : "OnDisable");
                    }
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return isEnabled && gameObject.activeSelf; }
        }

        /// <summary>
        /// Calls the behaviour's own method of that name, private or not, as the engine does.
        /// </summary>
        internal void SendMessage(string message)
        {
            var method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }
}
