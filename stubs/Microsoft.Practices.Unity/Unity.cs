// Replacement for the Unity 2/3 library (Microsoft.Practices.Unity): the Unity 2/3 names the callers use,
// handing on to the Unity 5 container (NuGet package Unity 5.11.10), which does the container's work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Builder;
using Unity.Processors;
using U = Unity;

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// This interface lacks CreateChildContainer, BuildUp, Teardown and AddExtension, which Unity
    /// 2/3's IUnityContainer declares. IsRegistered is a member here rather than an extension
    /// method.
    /// </summary>
    public interface IUnityContainer : IDisposable
    {
        IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers);
        IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetime);
        object Resolve(Type t, string name, params ResolverOverride[] resolverOverrides);
        IEnumerable<object> ResolveAll(Type t, params ResolverOverride[] resolverOverrides);
        bool IsRegistered(Type t, string name);
        IEnumerable<ContainerRegistration> Registrations { get; }
    }

    /// <summary>Unity 2/3 container over a Unity 5 container.</summary>
    public class UnityContainer : IUnityContainer
    {
        private readonly U.IUnityContainer _inner;

        public UnityContainer()
        {
            var inner = new U.UnityContainer();
            inner.AddExtension(new AttributeExtension());
            _inner = inner;
            // Resolving IUnityContainer (e.g. a [Dependency] IUnityContainer property) gives this container.
            _inner.RegisterInstance(typeof(IUnityContainer), null, this, new U.Lifetime.ExternallyControlledLifetimeManager());
        }

        /// <summary>
        /// A mapping given a lifetime or injection members also configures its target type under the same name with
        /// them (the popup managers register IShow/object → their window/view model, then resolve the window and the
        /// view model by their own types): resolving either gives the same configured object, with a lifetime the same
        /// instance.
        /// </summary>
        public IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
        {
            var lifetime = (U.Lifetime.ITypeLifetimeManager)lifetimeManager?.Inner;
            var members = (injectionMembers ?? new InjectionMember[0]).Select(m => m.Inner).ToArray();
            if (from != null && to != null && from != to && (lifetime != null || members.Length > 0))
            {
                _inner.RegisterType(to, to, Key(name), lifetime, members);
                // A plain mapping: Unity 5 resolves it through the target's registration under the same name.
                _inner.RegisterType(from, to, Key(name), null);
            }
            else
                _inner.RegisterType(from ?? to, to ?? from, Key(name), lifetime, members);
            return this;
        }

        public IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetime)
        {
            _inner.RegisterInstance(t, Key(name), instance, (U.Lifetime.IInstanceLifetimeManager)(lifetime ?? new ContainerControlledLifetimeManager()).Inner);
            return this;
        }

        public object Resolve(Type t, string name, params ResolverOverride[] resolverOverrides)
            => _inner.Resolve(t, Key(name), Inner(resolverOverrides));

        public IEnumerable<object> ResolveAll(Type t, params ResolverOverride[] resolverOverrides)
            => U.UnityContainerExtensions.ResolveAll(_inner, t, Inner(resolverOverrides));

        public bool IsRegistered(Type t, string name) => _inner.IsRegistered(t, Key(name));

        /// <summary>As Unity 2/3's build keys: an empty name is the default (unnamed) registration.</summary>
        private static string Key(string name) => string.IsNullOrEmpty(name) ? null : name;

        public IEnumerable<ContainerRegistration> Registrations
            => _inner.Registrations.Select(r => new ContainerRegistration(r.RegisteredType, r.MappedToType ?? r.RegisteredType, r.Name)).ToList();

        public void Dispose() => _inner.Dispose();

        private static U.Resolution.ResolverOverride[] Inner(ResolverOverride[] overrides)
            => (overrides ?? new ResolverOverride[0]).Select(o => o.Inner).ToArray();

        /// <summary>Makes Unity 5 inject the properties marked with this library's [Dependency] / [OptionalDependency].</summary>
        private class AttributeExtension : U.Extension.UnityContainerExtension
        {
            protected override void Initialize()
            {
                foreach (var processor in ((IEnumerable<MemberProcessor>)Context.BuildPlanStrategies).OfType<PropertyProcessor>())
                {
                    processor.Add(typeof(DependencyAttribute), a => ((DependencyAttribute)a).Name, (a, info, value) =>
                    {
                        var type = ((PropertyInfo)info).PropertyType;
                        var name = ((DependencyAttribute)a).Name;
                        return (ref BuilderContext c) => c.Resolve(type, name);
                    });
                    processor.Add(typeof(OptionalDependencyAttribute), a => ((OptionalDependencyAttribute)a).Name, (a, info, value) =>
                    {
                        var type = ((PropertyInfo)info).PropertyType;
                        var name = ((OptionalDependencyAttribute)a).Name;
                        return (ref BuilderContext c) =>
                        {
                            try { return c.Resolve(type, name); }
                            catch (Exception) { return null; }
                        };
                    });
                }
            }
        }
    }

    /// <summary>
    /// This class holds only the registered type, the mapped type and the name. Unity's
    /// ContainerRegistration also exposes the registration's LifetimeManager and
    /// LifetimeManagerType.
    /// </summary>
    public class ContainerRegistration
    {
        internal ContainerRegistration(Type registeredType, Type mappedToType, string name)
        {
            RegisteredType = registeredType;
            MappedToType = mappedToType;
            Name = name;
        }

        public Type RegisteredType { get; }
        public Type MappedToType { get; }
        public string Name { get; }
    }

    public static class UnityContainerExtensions
    {
        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, params InjectionMember[] injectionMembers) where TTo : TFrom
            => container.RegisterType(typeof(TFrom), typeof(TTo), null, null, injectionMembers);

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers) where TTo : TFrom
            => container.RegisterType(typeof(TFrom), typeof(TTo), null, lifetimeManager, injectionMembers);

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, string name, params InjectionMember[] injectionMembers) where TTo : TFrom
            => container.RegisterType(typeof(TFrom), typeof(TTo), name, null, injectionMembers);

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers) where TTo : TFrom
            => container.RegisterType(typeof(TFrom), typeof(TTo), name, lifetimeManager, injectionMembers);

        public static IUnityContainer RegisterType<T>(this IUnityContainer container, params InjectionMember[] injectionMembers)
            => container.RegisterType(typeof(T), null, null, null, injectionMembers);

        public static IUnityContainer RegisterType<T>(this IUnityContainer container, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
            => container.RegisterType(typeof(T), null, null, lifetimeManager, injectionMembers);

        public static IUnityContainer RegisterType<T>(this IUnityContainer container, string name, params InjectionMember[] injectionMembers)
            => container.RegisterType(typeof(T), null, name, null, injectionMembers);

        public static IUnityContainer RegisterType<T>(this IUnityContainer container, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
            => container.RegisterType(typeof(T), null, name, lifetimeManager, injectionMembers);

        public static IUnityContainer RegisterType(this IUnityContainer container, Type from, Type to, params InjectionMember[] injectionMembers)
            => container.RegisterType(from, to, null, null, injectionMembers);

        public static IUnityContainer RegisterInstance<TInterface>(this IUnityContainer container, TInterface instance)
            => container.RegisterInstance(typeof(TInterface), null, instance, null);

        public static IUnityContainer RegisterInstance<TInterface>(this IUnityContainer container, TInterface instance, LifetimeManager lifetimeManager)
            => container.RegisterInstance(typeof(TInterface), null, instance, lifetimeManager);

        public static IUnityContainer RegisterInstance<TInterface>(this IUnityContainer container, string name, TInterface instance)
            => container.RegisterInstance(typeof(TInterface), name, instance, null);

        public static T Resolve<T>(this IUnityContainer container, params ResolverOverride[] overrides)
            => (T)container.Resolve(typeof(T), null, overrides);

        public static T Resolve<T>(this IUnityContainer container, string name, params ResolverOverride[] overrides)
            => (T)container.Resolve(typeof(T), name, overrides);

        public static object Resolve(this IUnityContainer container, Type t, params ResolverOverride[] overrides)
            => container.Resolve(t, null, overrides);

        // A list (Unity 3 resolves all at once), so callers can also use List<T>.ForEach on the result.
        public static List<T> ResolveAll<T>(this IUnityContainer container, params ResolverOverride[] resolverOverrides)
            => container.ResolveAll(typeof(T), resolverOverrides).Cast<T>().ToList();

        public static bool IsRegistered<T>(this IUnityContainer container) => container.IsRegistered(typeof(T), null);

        public static bool IsRegistered<T>(this IUnityContainer container, string nameToCheck) => container.IsRegistered(typeof(T), nameToCheck);

        public static bool IsRegistered(this IUnityContainer container, Type typeToCheck) => container.IsRegistered(typeToCheck, null);
    }

    /// <summary>
    /// Unlike Unity's DependencyAttribute, which may also mark constructor and method parameters,
    /// this one may mark only properties. AttributeExtension injects only properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute() { }
        public DependencyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OptionalDependencyAttribute : Attribute
    {
        public OptionalDependencyAttribute() { }
        public OptionalDependencyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public abstract class LifetimeManager
    {
        internal readonly U.Lifetime.LifetimeManager Inner;

        protected LifetimeManager(U.Lifetime.LifetimeManager inner) { Inner = inner; }

        public virtual object GetValue()
        {
            var value = Inner.GetValue();
            return value == U.Lifetime.LifetimeManager.NoValue ? null : value;
        }

        public virtual void SetValue(object newValue) => Inner.SetValue(newValue);
        public virtual void RemoveValue() => Inner.RemoveValue();
    }

    /// <summary>One instance per container, disposed with the container.</summary>
    public class ContainerControlledLifetimeManager : LifetimeManager
    {
        public ContainerControlledLifetimeManager() : base(new Resettable()) { }

        /// <summary>As in Unity 2, RemoveValue disposes the held instance and the next resolve builds a new one.</summary>
        private class Resettable : U.Lifetime.ContainerControlledLifetimeManager
        {
            private readonly Func<U.Lifetime.ILifetimeContainer, object> _get, _tryGet;
            private readonly Action<object, U.Lifetime.ILifetimeContainer> _set;

            public Resettable() { _get = Get; _tryGet = TryGet; _set = Set; }

            public override void RemoveValue(U.Lifetime.ILifetimeContainer container = null)
            {
                base.RemoveValue(container);
                Value = NoValue;
                Get = _get; TryGet = _tryGet; Set = _set;
            }

            protected override U.Lifetime.LifetimeManager OnCreateLifetimeManager() => new Resettable();
        }
    }

    /// <summary>A new instance on every resolve.</summary>
    public class TransientLifetimeManager : LifetimeManager
    {
        public TransientLifetimeManager() : base(new U.Lifetime.TransientLifetimeManager()) { }
    }

    public abstract class InjectionMember
    {
        internal abstract U.Injection.InjectionMember Inner { get; }
    }

    /// <summary>Picks the constructor whose parameters match the given values / parameter markers.</summary>
    public class InjectionConstructor : InjectionMember
    {
        private readonly object[] _values;

        public InjectionConstructor(params object[] parameterValues) { _values = parameterValues ?? new object[0]; }

        internal override U.Injection.InjectionMember Inner
            => new U.Injection.InjectionConstructor(_values.Select(v => v is InjectionParameterValue p ? p.Inner : v).ToArray());
    }

    public abstract class InjectionParameterValue
    {
        internal abstract object Inner { get; }
    }

    /// <summary>A constructor argument resolved from the container (type, registration name).</summary>
    public class ResolvedParameter : InjectionParameterValue
    {
        private readonly Type _type;
        private readonly string _name;

        public ResolvedParameter(Type parameterType, string name) { _type = parameterType; _name = name; }

        internal override object Inner => new U.Injection.ResolvedParameter(_type, _name);
    }

    /// <summary>A constructor argument resolved from the container, or null when it can't be.</summary>
    public class OptionalParameter : InjectionParameterValue
    {
        private readonly Type _type;
        private readonly string _name;

        public OptionalParameter(Type type, string name) { _type = type; _name = name; }

        internal override object Inner => new U.Injection.OptionalParameter(_type, _name);
    }

    public class OptionalParameter<T> : OptionalParameter
    {
        public OptionalParameter(string name) : base(typeof(T), name) { }
    }

    public abstract class ResolverOverride
    {
        internal abstract U.Resolution.ResolverOverride Inner { get; }
    }

    /// <summary>Gives the value of the named constructor parameter for one resolve.</summary>
    public class ParameterOverride : ResolverOverride
    {
        private readonly string _name;
        private readonly object _value;

        public ParameterOverride(string parameterName, object parameterValue) { _name = parameterName; _value = parameterValue; }

        internal override U.Resolution.ResolverOverride Inner => new U.Resolution.ParameterOverride(_name, _value);
    }
}

namespace Microsoft.Practices.ObjectBuilder2
{
    public static class EnumerableExtensions
    {
        public static void ForEach<TItem>(this IEnumerable<TItem> sequence, Action<TItem> action)
        {
            foreach (var item in sequence) action(item);
        }
    }
}
