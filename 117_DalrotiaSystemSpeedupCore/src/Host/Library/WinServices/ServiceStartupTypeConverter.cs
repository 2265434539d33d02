using System;

namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    public static class ServiceStartupTypeConverter
    {
        /// <summary>
        /// Enum to integer
        /// </summary>
        /// <param name="value">Enum value</param>
        public static int ServiceStartupToIndex(ServiceStartupType value)
        {
            // The index is a position in declaration order as returned by Enum.GetValues, not the
            // underlying numeric value.
            Array arr = Enum.GetValues(typeof(ServiceStartupType));

            for (int i = 0; i < arr.Length; i++)
            {
                if ((ServiceStartupType)arr.GetValue(i) == value)
                {
                    return i;
                }
            }

            // Returned for values that are not defined members of the enum.
            return -1;
        }

        /// <summary>
        /// Integer to enum
        /// </summary>
        /// <param name="value">Index of enum list</param>
        public static ServiceStartupType IndexToServiceStartup(int value)
        {
            // An index outside 0 to count-1 throws IndexOutOfRangeException.
            return (ServiceStartupType)Enum.GetValues(typeof(ServiceStartupType)).GetValue(value);
        }
    }
}
