// Replacement for the DryIoc.MefAttributedModel library: reads the MEF/DryIocAttributes exports of
// assemblies and registers them, with their keys, reuse and repeated-export rules, into a DryIoc container.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using DryIocAttributes;

namespace DryIoc.MefAttributedModel
{
    public static class AttributedModel
    {
        /// <summary>As in MEF, an export without a reuse attribute is shared (a singleton).</summary>
        public static ReuseType DefaultReuse = ReuseType.Singleton;

        private const BindingFlags Members =
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        /// <summary>
        /// In this stub the container comes back unchanged, while the library returns a new
        /// container whose rules are set up for the MEF attributed model.
        /// </summary>
        public static IContainer WithMefAttributedModel(this IContainer container) => container;

        public static void RegisterExports(this IRegistrator registrator, IEnumerable<Assembly> assemblies)
        {
            foreach (var assembly in assemblies)
                RegisterExports(registrator, LoadableTypes(assembly).ToArray());
        }

        public static void RegisterExports(this IRegistrator registrator, params Type[] types)
        {
            foreach (var type in types.Where(t => t.IsClass))
            {
                if (!type.IsAbstract)
                    Register(registrator, type, () => type, null);
                foreach (var member in ExportableMembers(type))
                    Register(registrator, member, () => ReturnType(member), member);
            }
        }

        /// <summary>The type's fields, properties and methods; those whose signatures name an assembly this
        /// runtime lacks (e.g. WPF under Mono) can't be exported here and are passed over.</summary>
        private static IEnumerable<MemberInfo> ExportableMembers(Type type)
        {
            try
            {
                return type.GetMembers(Members).Where(m => (m is FieldInfo || m is PropertyInfo || m is MethodInfo) &&
                    m.GetCustomAttributes(typeof(ExportAttribute), false).Length > 0).ToList();
            }
            catch (Exception e) when (e is TypeLoadException || e is System.IO.FileNotFoundException)
            {
                return Enumerable.Empty<MemberInfo>();
            }
        }

        private static void Register(IRegistrator registrator, MemberInfo exported, Func<Type> exportedType, MemberInfo member)
        {
            var exports = exported.GetCustomAttributes(typeof(ExportAttribute), false).Cast<ExportAttribute>().ToList();
            if (exports.Count == 0)
                return;
            var type = exportedType();
            var reuseType = exported.GetCustomAttributes(typeof(ReuseAttribute), false).Cast<ReuseAttribute>()
                .Select(r => (ReuseType?)r.ReuseType).FirstOrDefault();
            var policy = exported.GetCustomAttributes(typeof(PartCreationPolicyAttribute), false).Cast<PartCreationPolicyAttribute>().FirstOrDefault();
            if (reuseType == null && policy != null && policy.CreationPolicy == CreationPolicy.NonShared)
                reuseType = ReuseType.Transient;
            var reuse = (reuseType ?? DefaultReuse) == ReuseType.Singleton ? Reuse.Singleton : Reuse.Transient;

            var factory = new Factory(member == null ? type : member.DeclaringType, reuse, member);
            foreach (var export in exports)
            {
                var exportEx = export as ExportExAttribute;
                var serviceType = export.ContractType ?? type;
                registrator.Register(factory, serviceType, exportEx?.ContractKey ?? export.ContractName,
                    (IfAlreadyRegistered)(int)(exportEx?.IfAlreadyExported ?? IfAlreadyExported.AppendNotKeyed));
            }
        }

        private static Type ReturnType(MemberInfo member) =>
            (member as FieldInfo)?.FieldType ?? (member as PropertyInfo)?.PropertyType ?? ((MethodInfo)member).ReturnType;

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
