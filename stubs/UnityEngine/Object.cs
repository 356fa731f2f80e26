// A stand-in for the Unity engine, which can't run here: the base types and the log that the library uses.
using System;

namespace UnityEngine
{
    public class Object
    {
        internal bool unloaded;

        public string name { get; set; }

        // Tests true when the object exists and has not been unloaded with its bundle.
        public static implicit operator bool(Object obj)
        {
            return obj != null && !obj.unloaded;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return Activator.CreateInstance<T>();
        }
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public static class Debug
    {
        public static void LogWarning(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
