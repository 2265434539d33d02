/*
 * Builds the resource provider that wraps a substitute repository, addressed by the host and path
 * taken from its SubstituteRepositoryAttribute. The provider's generic type comes from the
 * repository's IResourceRepository<T> interface. The instance is created by reflection, passing
 * the repository, the location and the broker as constructor arguments.
 */
using ResourceLocation = Dalrotia.Acp.ResourceLocation;
using System;
using System.Linq;
using System.Reflection;
using Dalrotia.Acp;
using Dalrotia.OE.WinCore.Extensions;
using SubstituteRepositoryAttribute = Dalrotia.OE.WinCore.AcpMessageProvider.SubstituteRepositoryAttribute;

namespace Dalrotia.OE.ServiceHost.AcpSubstitute
{
  public class SubstituteResourceProviderFactory
  {
    private readonly IAcpMessageBroker acpMessageBroker;

    public SubstituteResourceProviderFactory(IAcpMessageBroker acpMessageBroker)
    {
      this.acpMessageBroker = acpMessageBroker;
    }

    public IResourceProvider CreateSubstituteProviderFromRepository(object repository, SubstituteRepositoryAttribute substituteRepositoryAttribute)
    {
      var resourceLocation = new ResourceLocation
      {
        Host = substituteRepositoryAttribute.Host,
        Path = substituteRepositoryAttribute.Path,
      };

      return CreateProvider(repository, resourceLocation);
    }

    private IResourceProvider CreateProvider(object repository, ResourceLocation resourceLocation)
    {
      // Activator throws MissingMethodException if the chosen provider type has no constructor
      // that accepts these three arguments.
      return Activator.CreateInstance(GetProviderTypeForRepository(repository), repository,
        resourceLocation, acpMessageBroker) as IResourceProvider;
    }

    private Type GetProviderTypeForRepository(object repository)
    {
      var resourceType = GetResourceType(repository);
      // For a repository implementing IResourceRepository<Foo> and IStartStopable this yields
      // StartStopableResourceProvider<Foo>; without IStartStopable it yields
      // ResourceProvider<Foo>.
      return repository is IStartStopable
        ? typeof(StartStopableResourceProvider<>).MakeGenericType(resourceType)
        : typeof(ResourceProvider<>).MakeGenericType(resourceType);
    }

    /// <summary>
    /// The parameters match the TypeFilter signature that FindInterfaces requires; criteriaObj is
    /// not used.
    /// </summary>
    private bool IsResourceRepository(Type type, object criteriaObj)
    {
      return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IResourceRepository<>);
    }

    private SubstituteRepositoryAttribute GetSubstituteRepositoryAttribute(object obj)
    {
      return obj.GetType().GetCustomAttribute<SubstituteRepositoryAttribute>(false);
    }

    private Type GetResourceType(object obj)
    {
      // If the type implements several IResourceRepository<> interfaces, only the first one
      // FindInterfaces returns is used.
      var resourceInterface = obj.GetType().FindInterfaces(IsResourceRepository, null).FirstOrDefault();

      if (resourceInterface == null)
      {
        throw new Exception(obj.GetType() + " is not derived from " + typeof(IResourceRepository<>));
      }

      return resourceInterface.GetGenericArguments().FirstOrDefault();
    }
  }
}
