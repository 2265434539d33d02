// Replacement for the DryIoc library: a container that registers factories, chooses constructors,
// injects their arguments (also keyed, IEnumerable/array/IList, Lazy and Func wrappers, open generics)
// and keeps singletons.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    public enum IfUnresolved { Throw, ReturnDefault }

    public enum IfAlreadyRegistered { AppendNotKeyed, Throw, Keep, Replace, AppendNewImplementation }

    public interface IReuse { }

    /// <summary>
    /// Only Transient and Singleton exist here, so none of DryIoc's scoped reuses can be chosen,
    /// and both values are bare markers that are told apart by reference alone.
    /// </summary>
    public static class Reuse
    {
        private sealed class Kind : IReuse { }

        public static readonly IReuse Transient = new Kind();
        public static readonly IReuse Singleton = new Kind();
    }

    public class ContainerException : InvalidOperationException
    {
        public ContainerException(string message) : base(message) { }
    }

    /// <summary>How one registration makes its object: a type's constructor, an exported member, or a delegate.</summary>
    public sealed class Factory
    {
        /// <summary>
        /// DryIoc's Factory is abstract, with reflection and delegate subclasses. This stub folds
        /// both into one sealed class, and which kind it is depends on whether Delegate is set.
        /// </summary>
        public Factory(Type implementationType, IReuse reuse = null, MemberInfo member = null)
        {
            ImplementationType = implementationType;
            Reuse = reuse ?? DryIoc.Reuse.Transient;
            Member = member;
        }

        public Factory(Func<IResolver, object> factoryDelegate, IReuse reuse = null) : this((Type)null, reuse)
        {
            Delegate = factoryDelegate;
        }

        public Type ImplementationType { get; }
        public IReuse Reuse { get; }
        /// <summary>Exported field, property or method that gives the object; null for a constructor.</summary>
        public MemberInfo Member { get; }
        public Func<IResolver, object> Delegate { get; }
    }

    public interface IResolver
    {
        object Resolve(Type serviceType, object serviceKey = null, IfUnresolved ifUnresolved = IfUnresolved.Throw);
        IEnumerable<object> ResolveMany(Type serviceType);
    }

    public interface IRegistrator
    {
        void Register(Factory factory, Type serviceType, object serviceKey = null,
            IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed);
        bool IsRegistered(Type serviceType, object serviceKey = null);
    }

    public interface IContainer : IResolver, IRegistrator, IDisposable { }

    public class Container : IContainer
    {
        private sealed class Entry
        {
            public object Key;
            public Factory Factory;
        }

        private readonly Dictionary<Type, List<Entry>> _registry = new Dictionary<Type, List<Entry>>();
        private readonly Dictionary<Tuple<Factory, Type>, object> _singletons = new Dictionary<Tuple<Factory, Type>, object>();
        private readonly Dictionary<Type, object> _memberOwners = new Dictionary<Type, object>();
        [ThreadStatic] private static HashSet<Tuple<Factory, Type>> _building;

        public void Register(Factory factory, Type serviceType, object serviceKey = null,
            IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.AppendNotKeyed)
        {
            lock (_registry)
            {
                if (!_registry.TryGetValue(serviceType, out var entries))
                    _registry[serviceType] = entries = new List<Entry>();
                var same = entries.Where(e => Equals(e.Key, serviceKey)).ToList();
                if (same.Count > 0)
                {
                    // Any duplicate of a keyed registration throws here, even with Keep or
                    // Replace. DryIoc applies Keep and Replace to keyed registrations too and
                    // throws only for the appending options.
                    if (serviceKey != null || ifAlreadyRegistered == IfAlreadyRegistered.Throw)
                        throw new ContainerException($"Service {serviceType} with key '{serviceKey}' is already registered.");
                    if (ifAlreadyRegistered == IfAlreadyRegistered.Keep)
                        return;
                    if (ifAlreadyRegistered == IfAlreadyRegistered.Replace)
                        entries.RemoveAll(same.Contains);
                    if (ifAlreadyRegistered == IfAlreadyRegistered.AppendNewImplementation &&
                        factory.ImplementationType != null && same.Any(e => e.Factory.ImplementationType == factory.ImplementationType))
                        return;
                }
                entries.Add(new Entry { Key = serviceKey, Factory = factory });
            }
        }

        public bool IsRegistered(Type serviceType, object serviceKey = null) =>
            Find(serviceType).Any(e => serviceKey == null || Equals(e.Key, serviceKey));

        public object Resolve(Type serviceType, object serviceKey = null, IfUnresolved ifUnresolved = IfUnresolved.Throw)
        {
            if (serviceKey == null && (serviceType == typeof(IContainer) || serviceType == typeof(IResolver) || serviceType == typeof(IRegistrator)))
                return this;

            var entries = Find(serviceType);
            if (entries.Count == 0)
            {
                if (serviceKey == null && TryResolveWrapper(serviceType, out var wrapped))
                    return wrapped;
                if (ifUnresolved == IfUnresolved.ReturnDefault)
                    return null;
                throw new ContainerException($"Unable to resolve {serviceType}{(serviceKey == null ? "" : $" with key '{serviceKey}'")}: it is not registered.");
            }

            var matching = entries.Where(e => Equals(e.Key, serviceKey)).ToList();
            if (matching.Count != 1)
            {
                if (ifUnresolved == IfUnresolved.ReturnDefault)
                    return null;
                throw new ContainerException(matching.Count == 0
                    ? $"Unable to resolve {serviceType} with key '{serviceKey}'."
                    : $"Expecting a single default registration of {serviceType} but found {matching.Count}.");
            }
            return Create(matching[0].Factory, serviceType);
        }

        public IEnumerable<object> ResolveMany(Type serviceType) =>
            Find(serviceType).Select(e => Create(e.Factory, serviceType)).ToList();

        public void Dispose()
        {
            List<object> created;
            lock (_singletons)
            {
                created = _singletons.Values.ToList();
                _singletons.Clear();
            }
            foreach (var disposable in created.OfType<IDisposable>())
                disposable.Dispose();
        }

        private List<Entry> Find(Type serviceType)
        {
            lock (_registry)
            {
                if (_registry.TryGetValue(serviceType, out var entries) && entries.Count > 0)
                    return entries.ToList();
                if (serviceType.IsGenericType && _registry.TryGetValue(serviceType.GetGenericTypeDefinition(), out entries))
                    return entries.ToList();
                return new List<Entry>();
            }
        }

        private bool TryResolveWrapper(Type serviceType, out object result)
        {
            result = null;
            Type item = serviceType.IsArray ? serviceType.GetElementType() : null;
            if (serviceType.IsGenericType)
            {
                var definition = serviceType.GetGenericTypeDefinition();
                var argument = serviceType.GetGenericArguments()[0];
                if (definition == typeof(Lazy<>))
                {
                    result = Activator.CreateInstance(serviceType, MakeFunc(argument));
                    return true;
                }
                if (definition == typeof(Func<>))
                {
                    result = MakeFunc(argument);
                    return true;
                }
                if (Wrappers.Contains(definition))
                    item = argument;
            }
            if (item == null)
                return false;
            var many = ResolveMany(item).ToList();
            var array = Array.CreateInstance(item, many.Count);
            for (int i = 0; i < many.Count; i++)
                array.SetValue(many[i], i);
            result = array;
            return true;
        }

        private Delegate MakeFunc(Type type)
        {
            Func<object> resolve = () => Resolve(type);
            var call = System.Linq.Expressions.Expression.Convert(
                System.Linq.Expressions.Expression.Invoke(System.Linq.Expressions.Expression.Constant(resolve)), type);
            return System.Linq.Expressions.Expression.Lambda(typeof(Func<>).MakeGenericType(type), call).Compile();
        }

        private object Create(Factory factory, Type serviceType)
        {
            var implementation = factory.ImplementationType;
            if (implementation != null && implementation.IsGenericTypeDefinition)
                implementation = implementation.MakeGenericType(serviceType.GetGenericArguments());

            var id = Tuple.Create(factory, implementation ?? serviceType);
            if (factory.Reuse != Reuse.Singleton)
                return Build(factory, implementation, id);
            lock (_singletons)
            {
                if (!_singletons.TryGetValue(id, out var instance))
                    _singletons[id] = instance = Build(factory, implementation, id);
                return instance;
            }
        }

        private object Build(Factory factory, Type implementation, Tuple<Factory, Type> id)
        {
            var building = _building ?? (_building = new HashSet<Tuple<Factory, Type>>());
            if (!building.Add(id))
                throw new ContainerException($"Recursive dependency detected while resolving {id.Item2}.");
            try
            {
                if (factory.Delegate != null)
                    return factory.Delegate(this);
                switch (factory.Member)
                {
                    case null:
                        return Construct(implementation);
                    case FieldInfo field:
                        return field.GetValue(field.IsStatic ? null : Owner(field.DeclaringType));
                    case PropertyInfo property:
                        return property.GetValue(property.GetGetMethod(true).IsStatic ? null : Owner(property.DeclaringType));
                    case MethodInfo method:
                        return Invoke(method, method.IsStatic ? null : Owner(method.DeclaringType));
                    default:
                        throw new ContainerException($"Unsupported exported member {factory.Member}.");
                }
            }
            finally
            {
                building.Remove(id);
            }
        }

        /// <summary>The one instance of a class whose instance members are exported.</summary>
        private object Owner(Type type)
        {
            lock (_singletons)
            {
                if (!_memberOwners.TryGetValue(type, out var owner))
                    _memberOwners[type] = owner = IsRegistered(type) ? Resolve(type) : Construct(type);
                return owner;
            }
        }

        private object Construct(Type type)
        {
            var constructors = type.GetConstructors();
            // DryIoc's default rules accept a type only if it has a single public constructor.
            // Here, when no constructor has ImportingConstructor and there are several, the one
            // with the most parameters that can all be resolved is taken.
            var constructor =
                constructors.FirstOrDefault(c => c.IsDefined(typeof(System.ComponentModel.Composition.ImportingConstructorAttribute), false))
                ?? (constructors.Length == 1 ? constructors[0] : null)
                ?? constructors.OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault(c => c.GetParameters().All(CanResolve));
            if (constructor == null)
                throw new ContainerException($"Unable to select a constructor of {type} with resolvable arguments.");
            return constructor.Invoke(constructor.GetParameters().Select(ResolveParameter).ToArray());
        }

        private object Invoke(MethodInfo method, object target) =>
            method.Invoke(target, method.GetParameters().Select(ResolveParameter).ToArray());

        private static object KeyOf(ParameterInfo parameter)
        {
            var import = parameter.GetCustomAttributes(typeof(System.ComponentModel.Composition.ImportAttribute), false)
                .Cast<System.ComponentModel.Composition.ImportAttribute>().FirstOrDefault();
            if (import == null)
                return null;
            var keyProperty = import.GetType().GetProperty("ContractKey");
            return keyProperty?.GetValue(import) ?? import.ContractName;
        }

        private static readonly Type[] Wrappers =
        {
            typeof(Lazy<>), typeof(Func<>), typeof(IEnumerable<>), typeof(IList<>), typeof(ICollection<>),
            typeof(IReadOnlyList<>), typeof(IReadOnlyCollection<>)
        };

        private bool CanResolve(ParameterInfo parameter)
        {
            var type = parameter.ParameterType;
            var key = KeyOf(parameter);
            if (parameter.IsOptional || IsRegistered(type, key))
                return true;
            return key == null && (type == typeof(IContainer) || type == typeof(IResolver) || type == typeof(IRegistrator) ||
                type.IsArray || type.IsGenericType && Wrappers.Contains(type.GetGenericTypeDefinition()));
        }

        private object ResolveParameter(ParameterInfo parameter)
        {
            var value = Resolve(parameter.ParameterType, KeyOf(parameter),
                parameter.IsOptional ? IfUnresolved.ReturnDefault : IfUnresolved.Throw);
            return value == null && parameter.IsOptional ? parameter.DefaultValue : value;
        }
    }

    /// <summary>The generic and type-pair forms of registration and resolution.</summary>
    public static class Registrator
    {
        public static void Register<TService, TImplementation>(this IRegistrator registrator, IReuse reuse = null)
            where TImplementation : TService =>
            registrator.Register(new Factory(typeof(TImplementation), reuse), typeof(TService));

        public static void Register(this IRegistrator registrator, Type serviceType, Type implementationType, IReuse reuse = null) =>
            registrator.Register(new Factory(implementationType, reuse), serviceType);

        public static void RegisterInstance<TService>(this IRegistrator registrator, TService instance) =>
            registrator.Register(new Factory(_ => instance, Reuse.Singleton), typeof(TService), null, IfAlreadyRegistered.Replace);

        public static void UseInstance(this IRegistrator registrator, Type serviceType, object instance) =>
            registrator.Register(new Factory(_ => instance, Reuse.Singleton), serviceType, null, IfAlreadyRegistered.Replace);

        public static bool IsRegistered<TService>(this IRegistrator registrator, object serviceKey = null) =>
            registrator.IsRegistered(typeof(TService), serviceKey);

        public static TService Resolve<TService>(this IResolver resolver, IfUnresolved ifUnresolved = IfUnresolved.Throw) =>
            (TService)resolver.Resolve(typeof(TService), null, ifUnresolved);

        public static TService Resolve<TService>(this IResolver resolver, object serviceKey) =>
            (TService)resolver.Resolve(typeof(TService), serviceKey);
    }
}
