// Stand-in for Unity (UnityEngine): not the engine, only the members that the scripts in
// src/Assets/scripts call, and the few that a host doing Unity's part needs (create and parent
// GameObjects, add components, send a message by name, press a key for one frame).
// No physics is simulated.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
    }

    public class GameObject : Object
    {
        public Transform transform { get; }
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (Component component in components)
            {
                if (component is T t)
                {
                    found.Add(t);
                }
            }
            foreach (Transform child in transform.children)
            {
                found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            }
            return found.ToArray();
        }

        // Calls the named method on every MonoBehaviour of this object, private ones too.
        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToArray())
            {
                MethodInfo method = component.GetType().GetMethod(methodName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                // A method that no MonoBehaviour has is skipped silently in this stub. Unity's
                // SendMessage by default logs an error for a missing receiver.
                if (component is MonoBehaviour && method != null)
                {
                    method.Invoke(component, null);
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        /// <summary>
        /// Only the getter follows the GameObject here: setting a component's name writes a field
        /// that is never read. In Unity, setting it renames the GameObject.
        /// </summary>
        public override string name => gameObject.name;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() where T : Component => gameObject.GetComponentsInChildren<T>();
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        private Transform parent;
        internal readonly List<Transform> children = new List<Transform>();

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
    }

    public class Rigidbody : Component
    {
        public float mass = 1;
        /// <summary>
        /// The tensor is fixed at (1, 1, 1) until set, unlike Unity, which computes it from the
        /// body's colliders and mass.
        /// </summary>
        public Vector3 inertiaTensor = new Vector3(1, 1, 1);
        public bool isKinematic;
        public bool useGravity = true;

        // No physics is simulated: the torque is not applied to anything.
        public void AddRelativeTorque(Vector3 torque)
        {
        }
    }

    public abstract class Collider : Component
    {
    }

    public class CapsuleCollider : Collider
    {
    }

    public enum ConfigurableJointMotion { Locked, Limited, Free }

    public enum RotationDriveMode { XYAndZ, Slerp }

    public struct JointDrive
    {
        public float positionSpring;
        public float positionDamper;
        public float maximumForce;
    }

    public class ConfigurableJoint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public JointDrive slerpDrive;
        public Quaternion targetRotation = Quaternion.identity;
        public RotationDriveMode rotationDriveMode;
        public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion = ConfigurableJointMotion.Free;
    }

    public class CanvasRenderer : Component
    {
    }

    public class Camera : Component
    {
    }

    public struct Color
    {
    }

    public static class Physics
    {
        private static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider a, Collider b)
        {
            ignored.Add((a, b));
            ignored.Add((b, a));
        }

        public static bool GetIgnoreCollision(Collider a, Collider b) => ignored.Contains((a, b));
    }

    public enum KeyCode
    {
        None = 0,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9
    }

    public static class Input
    {
        private static KeyCode keyDown = KeyCode.None;

        // The host says which key goes down in the frame it is about to run (KeyCode.None for none).
        public static void SetKeyDown(KeyCode key)
        {
            keyDown = key;
        }

        /// <summary>
        /// A key stays down in every call until the host sets another, unlike Unity, where
        /// GetKeyDown is true only in the frame the key went down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == keyDown;
    }

    public static class Time
    {
        public static float timeScale = 1.0f;
    }

    public static class Application
    {
        // Unity sets it to the project's Assets folder; here the host does.
        public static string dataPath { get; set; } = "Assets";
    }

    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        public static int Range(int min, int max) => generator.Next(min, max);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public class Logger
    {
        public ILogHandler logHandler { get; set; }

        public Logger(ILogHandler logHandler)
        {
            this.logHandler = logHandler;
        }

        public void Log(string tag, object message)
        {
            logHandler.LogFormat(LogType.Log, null, "{0}: {1}", tag, message);
        }

        public void LogException(Exception exception, Object context)
        {
            logHandler.LogException(exception, context);
        }
    }

    public static class Debug
    {
        private class ConsoleLogHandler : ILogHandler
        {
            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                Console.WriteLine(format, args);
            }

            public void LogException(Exception exception, Object context)
            {
                Console.Error.WriteLine(exception);
            }
        }

        public static Logger unityLogger { get; } = new Logger(new ConsoleLogHandler());
    }
}
