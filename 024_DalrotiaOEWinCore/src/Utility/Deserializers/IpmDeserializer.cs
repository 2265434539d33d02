/*
 * Converts an Ipm's display priority, position and type between their enum properties and their
 * snake-case string forms. OnDeserialized fills the enums from the serialized strings, and
 * OnSerializing writes the strings from the enums. Both change the given instance and return it.
 */
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.WinCore.Utility.Deserializers
{
    public static class IpmDeserializer
    {
        public static Ipm OnDeserialized(Ipm ipm)
        {
            ipm.Priority = EnumUtils<Ipm.DisplayPriority>.ParseFromSnakeCase(ipm.SerializedDisplayPriority);
            ipm.Position = EnumUtils<Ipm.DisplayPosition>.ParseFromSnakeCase(ipm.SerializedPosition);
            ipm.Type = EnumUtils<Ipm.DisplayType>.ParseFromSnakeCase(ipm.SerializedDisplayType);

            return ipm;
        }

        public static Ipm OnSerializing(Ipm ipm)
        {
            ipm.SerializedDisplayPriority = ipm.Priority.ToString().CamelCaseToSnakeCase();
            ipm.SerializedPosition = ipm.Position.ToString().CamelCaseToSnakeCase();
            ipm.SerializedDisplayType = ipm.Type.ToString().CamelCaseToSnakeCase();

            return ipm;
        }
    }
}
