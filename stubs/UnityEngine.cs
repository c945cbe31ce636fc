// Stand-in for the Unity engine: the objects, components and coroutines that the plug-in and the
// game stand-in call, and a frame step (Engine.Step) that the host and the tests call in place of
// Unity's player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;

namespace UnityEngine
{
    public enum HideFlags { None, HideAndDontSave }

    public class Object
    {
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object obj) => obj is not null;

        // The stand-in never unloads a scene, so every object is kept.
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new();

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Like Unity, this calls the new component's Awake before it returns.</summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.Behaviours.Add(behaviour);
                Engine.SendMessage(behaviour, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        // As in Unity, a component goes by its GameObject's name.
        public new string name => gameObject.name;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = GetComponent<T>();
            for (var i = 0; found == null && i < transform.childCount; i++)
            {
                found = transform.GetChild(i).GetComponentInChildren<T>(includeInactive);
            }
            return found;
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new();

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform parent) => parent._children.Add(this);

        /// <summary>Finds a descendant by a path of child names, such as "Canvas/0_TopBar".</summary>
        public Transform Find(string path)
        {
            var found = this;
            foreach (var childName in path.Split('/'))
            {
                found = found?._children.Find(child => child.name == childName);
            }
            return found;
        }
    }

    public class MonoBehaviour : Component
    {
        internal readonly List<Coroutine> Coroutines = new();

        /// <summary>Like Unity, this runs the routine up to its first yield before it returns.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            if (coroutine.MoveNext())
            {
                Coroutines.Add(coroutine);
            }
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Remove(routine);
    }

    public sealed class Coroutine
    {
        private readonly IEnumerator _routine;

        internal Coroutine(IEnumerator routine) => _routine = routine;

        internal bool Waiting => _routine.Current is CustomYieldInstruction { keepWaiting: true };

        internal bool MoveNext() => _routine.MoveNext();
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitUntil(Func<bool> predicate) : CustomYieldInstruction
    {
        public override bool keepWaiting => !predicate();
    }

    public class WaitForSecondsRealtime(float time) : CustomYieldInstruction
    {
        private readonly float _until = Time.realtimeSinceStartup + time;

        public override bool keepWaiting => Time.realtimeSinceStartup < _until;
    }

    public static class Time
    {
        public static float realtimeSinceStartup { get; internal set; }
    }

    /// <summary>
    /// The stand-in's player loop. Each step is one frame at 90 frames a second: Start once on new
    /// behaviours, Update on each, then the coroutines that are done waiting. Unity calls Awake,
    /// Start and Update by name, whether public or private, and so does this.
    /// </summary>
    public static class Engine
    {
        private const float FrameTime = 1 / 90f;

        internal static readonly List<MonoBehaviour> Behaviours = new();
        private static readonly HashSet<MonoBehaviour> Started = new();

        public static void Step(int frames = 1)
        {
            for (var frame = 0; frame < frames; frame++)
            {
                Time.realtimeSinceStartup += FrameTime;
                foreach (var behaviour in Behaviours.ToArray())
                {
                    if (Started.Add(behaviour)) SendMessage(behaviour, "Start");
                }
                foreach (var behaviour in Behaviours.ToArray()) SendMessage(behaviour, "Update");
                foreach (var behaviour in Behaviours.ToArray())
                {
                    foreach (var coroutine in behaviour.Coroutines.ToArray())
                    {
                        if (!coroutine.Waiting && !coroutine.MoveNext()) behaviour.Coroutines.Remove(coroutine);
                    }
                }
            }
        }

        internal static void SendMessage(MonoBehaviour behaviour, string methodName) =>
            AccessTools.Method(behaviour.GetType(), methodName, Type.EmptyTypes)?.Invoke(behaviour, null);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>The stand-in has no scenes to load: it only tells the listeners.</summary>
        public static void LoadScene(string sceneName) =>
            sceneLoaded?.Invoke(new Scene(), LoadSceneMode.Single);
    }
}
