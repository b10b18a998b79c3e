// Part of the Unity stand-in: what the engine's serializer and player loop do to objects it creates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        private const int MaxDepth = 10;

        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Gives each null field that Unity's serializer writes (public or [SerializeField], not
        /// [NonSerialized]) a new empty value: lists, arrays, strings and [Serializable] classes.
        /// </summary>
        internal static void FillSerializedFields(object target, int depth)
        {
            for (Type type = target.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(InstanceMembers))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || field.GetValue(target) != null
                        || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
                    {
                        continue;
                    }

                    object value = NewEmptyValue(field.FieldType, depth);
                    if (value != null)
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static object NewEmptyValue(Type type, int depth)
        {
            if (type == typeof(string))
            {
                return "";
            }

            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }

            bool serializableClass = type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(type)
                && type.Namespace?.StartsWith("System") != true && type.GetConstructor(Type.EmptyTypes) != null;
            if (!serializableClass || depth >= MaxDepth)
            {
                return null;
            }

            object value = Activator.CreateInstance(type);
            FillSerializedFields(value, depth + 1);
            return value;
        }

        /// <summary>
        /// Calls the message method of that name, as the engine does, logging what it throws.
        /// </summary>
        internal static void Call(object target, string message)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, InstanceMembers, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(target, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Runs a coroutine to its end at once, stepping into each yielded IEnumerator; an
        /// exception ends it and is logged.
        /// </summary>
        internal static void RunToEnd(IEnumerator routine)
        {
            try
            {
                while (routine.MoveNext())
                {
                    if (routine.Current is IEnumerator nested)
                    {
                        RunToEnd(nested);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
