// Stand-in for the Unity engine: objects, their components and transforms.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        // A copy of a prefab in the scene, with the original's placing and a fresh component of each of its types.
        public static Object Instantiate(Object original)
        {
            // The cast takes only GameObjects here, so any other Object fails, while Unity's
            // Instantiate also clones components and other assets.
            GameObject prefab = (GameObject)original;
            GameObject copy = new GameObject(prefab.name + "(Clone)");
            copy.transform.position = prefab.transform.position;
            copy.transform.rotation = prefab.transform.rotation;
            copy.transform.localScale = prefab.transform.localScale;
            foreach (Component component in prefab.components)
            {
                // Each copy gets new components with their fields at initial values, while Unity's
                // Instantiate copies the prefab's serialized field values and its children too.
                copy.AddComponent(component.GetType());
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here: setting it calls no OnEnable or OnDisable, which Unity calls when a
        /// MonoBehaviour is switched on or off.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.scene.Add(this);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject primitive = new GameObject(type.ToString());
            primitive.AddComponent<Renderer>().material = new Material();
            return primitive;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            // Public lists left null start empty, as Unity's serializer makes them.
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>) && field.GetValue(component) == null)
                {
                    field.SetValue(component, Activator.CreateInstance(field.FieldType));
                }
            }
            components.Add(component);
            if (Engine.scene.Contains(this))
            {
                Engine.Call(component, "Awake");
                Engine.Call(component, "OnEnable");
            }
            return component;
        }
    }

    public class Transform : Component
    {
        const float Degrees = MathF.PI / 180;

        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal N.Quaternion rotation = N.Quaternion.Identity;

        public Vector3 forward => Turn(rotation, Vector3.forward);

        // Euler angles in degrees, turned about the object's own axes: z, then x, then y.
        public void Rotate(Vector3 eulers)
        {
            rotation *= N.Quaternion.CreateFromYawPitchRoll(eulers.y * Degrees, eulers.x * Degrees, eulers.z * Degrees);
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        // Forward toward the point, with no roll: a turn about up, then a tilt (positive x tilts down).
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            rotation = N.Quaternion.CreateFromYawPitchRoll(MathF.Atan2(d.x, d.z), -MathF.Atan2(d.y, MathF.Sqrt(d.x * d.x + d.z * d.z)), 0);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            N.Quaternion turn = N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(new N.Vector3(axis.x, axis.y, axis.z)), angle * Degrees);
            position = point + Turn(turn, position - point);
            rotation = turn * rotation;
        }

        static Vector3 Turn(N.Quaternion turn, Vector3 v)
        {
            N.Vector3 t = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), turn);
            return new Vector3(t.X, t.Y, t.Z);
        }
    }
}
