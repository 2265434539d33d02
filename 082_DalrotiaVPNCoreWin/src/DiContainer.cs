/*
 * Process-wide service locator kept in static dictionaries. Resolve looks first for a cached
 * object, then for a singleton factory whose result it caches, then for a per-call factory, and
 * returns null if none is registered. Separately, string keys map to getters that GetValue reads.
 * GetExportedTypes scans an assembly for ExportAttribute so that Register can bind a contract type
 * to the class that exports it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace Dalrotia.VPN.Core.Win
{
    /// <remarks>A simple DI container.</remarks>
    public static class DiContainer
    {
        /// <summary>
        /// Placed on an implementing class; the argument names the contract type that
        /// GetExportedTypes files the class under.
        /// </summary>
        public class ExportAttribute : Attribute
        {
            public ExportAttribute(Type t)
            {
                ImplementedType = t;
            }
            public Type ImplementedType { get; set; }
        }

        [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable", Justification = "Serialization is not used")]
        public class ExportedTypes : Dictionary<Type, Type>
        {
        }

        /// <summary>
        /// Filled by SetInstance and by the first Resolve through a singleton factory; the only map
        /// that Clear empties.
        /// </summary>
        private static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private static readonly Dictionary<Type, Func<object>> activators = new Dictionary<Type, Func<object>>();
        private static readonly Dictionary<Type, Func<object>> nonSharedActivators = new Dictionary<Type, Func<object>>();
        private static readonly Dictionary<string, Func<object>> values = new Dictionary<string, Func<object>>();

        public static void SetInstance<T>(object value) where T: class
        {
            instances[typeof(T)] = value;
        }

        public static T Resolve<T>() where T: class
        {
            // A stored null does not count, so resolution falls through to the factories.
            if (instances.TryGetValue(typeof(T), out object resolved) && resolved != null)
            {
                return (T) resolved;
            }

            // A type registered in both factory maps resolves as a singleton because this map is
            // checked first.
            if (activators.TryGetValue(typeof(T), out Func<object> activator))
            {
                var instance = activator();
                instances[typeof(T)] = instance;
                return (T) instance;
            }

            if (nonSharedActivators.TryGetValue(typeof(T), out Func<object> nonSharedActivator))
            {
                return (T) nonSharedActivator();
            }

            return default(T);
        }

        public static void SetActivator<T>(Func<object> func, CreationMode creationMode = CreationMode.Singleton)
        {
            if (creationMode == CreationMode.Multiple)
            {
                nonSharedActivators[typeof(T)] = func;
                return;
            }
            activators[typeof(T)] = func;
        }

        public static void Register<T>(Type instanceType, CreationMode creationMode = CreationMode.Singleton)
        {
            if (creationMode == CreationMode.Multiple)
            {
                // Activator.CreateInstance needs a public parameterless constructor on
                // instanceType; without one the failure surfaces at Resolve, not here.
                nonSharedActivators[typeof(T)] = () => Activator.CreateInstance(instanceType);
                return;
            }
            activators[typeof(T)] = () => Activator.CreateInstance(instanceType);
        }

        public static void Register<T>(ExportedTypes exportedTypes, CreationMode creationMode = CreationMode.Singleton)
        {
            exportedTypes.TryGetValue(typeof(T), out Type type);
            if (type == null)
            {
                throw new InvalidCastException($"Type {typeof(T)} could not be resolved");
            }
            Register<T>(type, creationMode);
        }

        public static void SetGetter(string key, Func<object> getter)
        {
            values[key] = getter;
        }

        public static T GetValue<T>(string key)
        {
            if (values.TryGetValue(key, out Func<object> getter))
            {
                // The getter runs on every call, so the value is current; a missing key gives
                // default, for example null for string or false for bool.
                return (T) getter();
            }
            return default(T);
        }

        public static void Clear()
        {
            // Factories and getters stay registered, so the next Resolve of a singleton type
            // builds a new object.
            instances.Clear();
        }

        public static ExportedTypes GetExportedTypes(Assembly assembly)
        {
            var result = new ExportedTypes();

            foreach (var type in assembly.GetTypes())
            {
                var export = type.GetCustomAttributes(typeof(ExportAttribute), false).FirstOrDefault();
                if (export is ExportAttribute exportAttribute)
                {
                    // If two classes export the same contract type, the one enumerated later
                    // replaces the earlier entry.
                    result[exportAttribute.ImplementedType] = type;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Any value other than Multiple is handled as Singleton by SetActivator and Register.
    /// </summary>
    public enum CreationMode
    {
        Singleton,
        Multiple
    }
}
