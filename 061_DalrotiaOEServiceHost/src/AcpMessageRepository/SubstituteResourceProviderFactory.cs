/*
 * Turns an exported repository object into a resource provider by reflection. The repository's
 * class must carry a SubstituteRepositoryAttribute, whose Host and Path become the provider's
 * location, and must implement IResourceRepository<T>, whose T picks the generic provider type.
 * Repositories that also implement IStartStopable get StartStopableResourceProvider<T>, others
 * ResourceProvider<T>; the chosen type is constructed with the repository, location and broker.
 */
using ResourceLocation = Dalrotia.Acp.ResourceLocation;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Extensions;
using System;
using System.Linq;
using System.Reflection;
using Dalrotia.Acp;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public class SubstituteResourceProviderFactory
    {
        private readonly IAcpMessageBroker acpMessageBroker;

        public SubstituteResourceProviderFactory(IAcpMessageBroker acpMessageBroker)
        {
            this.acpMessageBroker = acpMessageBroker;
        }

        public IResourceProvider CreateSubstituteProviderFromRepository(object repository)
        {
            var substituteRepositoryAttribute = GetSubstituteRepositoryAttribute(repository);
            if (substituteRepositoryAttribute == null)
            {
                throw new Exception(repository.GetType() + " is exported as SubstituteRepository but has no SubstituteRepository attribute defined.");
            }

            var resourceLocation = new ResourceLocation()
            {
                Host = substituteRepositoryAttribute.Host,
                Path = substituteRepositoryAttribute.Path,
            };
            return CreateProvider(repository, resourceLocation);
        }

        private IResourceProvider CreateProvider(object repository, ResourceLocation resourceLocation)
        {
            var providerType = GetProviderTypeForRepository(repository);
            // The provider type needs a constructor taking these three arguments in this order;
            // the as cast yields null if the created object is not an IResourceProvider.
            var substituteProvider = Activator.CreateInstance(providerType, repository, resourceLocation, acpMessageBroker);
            return substituteProvider as IResourceProvider;
        }

        private Type GetProviderTypeForRepository(object repository)
        {
            Type resourceType = GetResourceType(repository);
            // For example, a repository implementing IResourceRepository<Foo> and IStartStopable
            // becomes StartStopableResourceProvider<Foo>.
            var providerType = (repository is IStartStopable)
                    ? typeof(StartStopableResourceProvider<>).MakeGenericType(resourceType)
                    : typeof(ResourceProvider<>).MakeGenericType(resourceType);
            return providerType;
        }

        /// <summary>
        /// TypeFilter for FindInterfaces; the criteria argument is ignored and only constructed
        /// IResourceRepository&lt;&gt; interfaces match.
        /// </summary>
        private bool IsResourceRepository(Type type, object criteriaObj)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IResourceRepository<>);
        }

        private SubstituteRepositoryAttribute GetSubstituteRepositoryAttribute(object obj)
        {
            // Passing false means an attribute placed only on a base class is not found.
            return obj.GetType().GetCustomAttribute<SubstituteRepositoryAttribute>(false);
        }

        private Type GetResourceType(object obj)
        {
            // If the class implements IResourceRepository<> for several types, whichever
            // FindInterfaces returns first decides T.
            var repoInterfaceType = obj.GetType().FindInterfaces(IsResourceRepository, null)
                                       .FirstOrDefault();
            if (repoInterfaceType == null)
            {
                throw new Exception(obj.GetType() + " is not derived from " + typeof(IResourceRepository<>));
            }

            return repoInterfaceType.GetGenericArguments().FirstOrDefault();
        }
    }
}
