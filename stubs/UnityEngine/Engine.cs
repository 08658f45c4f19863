// Stand-in for the Unity engine: the scene and its frames, assets, time, the plain components, and
// the small static classes that the scripts call. Nothing is rendered and no physics is simulated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // The host's side, which Unity's player loop does: the scene's objects and one call a frame.
    public static class Engine
    {
        public static List<GameObject> scene = new List<GameObject>();
        public static bool quit = false;

        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // A copy: what is created during this frame starts on the next.
            List<MonoBehaviour> live = scene.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in live.Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in live)
            {
                Call(behaviour, "FixedUpdate");
            }
            foreach (MonoBehaviour behaviour in live)
            {
                Call(behaviour, "Update");
            }
        }

        // An exception is logged in one line, as Unity logs it, and the frame goes on.
        internal static void Call(Component component, string method)
        {
            try
            {
                component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
            }
        }
    }

    public static class Resources
    {
        static Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static Object Load(string path) => assets.GetValueOrDefault(path);

        // The host hands the assets in under their names.
        public static void Add(string path, Object asset)
        {
            assets[path] = asset;
        }

        // A prefab is kept out of the scene, so it never wakes, starts or updates.
        public static void AddPrefab(string path, params Type[] components)
        {
            GameObject prefab = new GameObject(path);
            Engine.scene.Remove(prefab);
            foreach (Type component in components)
            {
                prefab.AddComponent(component);
            }
            Add(path, prefab);
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Application
    {
        public static void Quit()
        {
            Engine.quit = true;
        }
    }

    // Holds its values only: no physics is simulated.
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
    }

    public class BoxCollider : Component
    {
        public bool enabled = true;
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class Material : Object
    {
        public Vector2 mainTextureScale = new Vector2(1, 1);
    }

    public class Camera : Behaviour
    {
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    public enum PrimitiveType
    {
        Cube,
        Plane
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
