using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.ServiceProcess;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Gives access to the Windows Management Instrumentation API.
    /// </summary>
    internal class WmiWrapper : IWmiWrapper
    {
        /// <summary>
        /// Name of the WMI service whose status is checked before every query.
        /// </summary>
        public const string WmiServiceName = "Winmgmt";

        /// <summary>
        /// Indicates whether the Windows Management Instrumentation service has the status "paused".
        /// </summary>
        /// <returns>true if pause status else false</returns>
        private static bool IsWmiServicePaused()
        {
            // ServiceController throws InvalidOperationException when the service cannot be found
            // or queried; it is rewrapped so callers only need to handle ManagementException.
            try
            {
                using (var serviceController = new ServiceController(WmiServiceName))
                {
                    return serviceController.Status == ServiceControllerStatus.Paused;
                }
            }
            catch (InvalidOperationException wmiServiceNotFoundException)
            {
                throw new ManagementException(
                    "Unable to query the status of the Windows Management Instrumentation service.",
                    wmiServiceNotFoundException);
            }
        }

        /// <summary>
        /// Get property of first instance of class
        /// </summary>
        /// <param name="className">Class name from which property should be read</param>
        /// <param name="propertyName">Property whose value is needed</param>
        /// <param name="propertyNameToSortBy">only one property will be read from class object that is present in this property so sortable objects will contain similar values.</param>
        /// <param name="propertyTypeToSortBy">type of @propertyNameToSortBy object to enable sorting</param>
        /// <returns>value of property of class in string, last updated object. or empty string if no instance found</returns>
        public string GetPropertyOfFirstInstanceOfClass(string className, string propertyName, string propertyNameToSortBy, Type propertyTypeToSortBy)
        {
            var managementObjects = RunWqlStatement(CreateWqlStatement(className,
                new[] {propertyName, propertyNameToSortBy}));
            try
            {
                // Sorts ascending by the converted value, so the entry returned is the one with
                // the smallest sort value. A failed conversion surfaces here or when the first
                // entry is read, so both calls stay inside the try.
                var sortedList = managementObjects.OrderBy(obj => Convert.ChangeType(obj[propertyNameToSortBy], propertyTypeToSortBy));

                return GetPropertyOfFirstEntry(sortedList, propertyName);
            }
            catch (InvalidCastException invalidCastException)
            {
                throw new ManagementException(string.Format("Cannot convert property {0} into a {1}: {2}",
                    propertyNameToSortBy,
                    propertyTypeToSortBy,
                    invalidCastException.Message));
            }
        }


        /// <summary>
        /// Returns the property of whichever instance WMI yields first, with no ordering applied.
        /// </summary>
        public string GetPropertyOfFirstInstanceOfClass(string className, string propertyName)
        {
            var managementObjects = RunWqlStatement(CreateWqlStatement(className, propertyName));

            return GetPropertyOfFirstEntry(managementObjects, propertyName);
        }

        private static string CreateWqlStatement(string className, string propertyName)
        {
            return CreateWqlStatement(className, new[] { propertyName });
        }

        private static string CreateWqlStatement(string className, string[] propertyNames, string condition = null)
        {
            var conditions = CreateConditions(propertyNames, condition);
            // For class C and properties A and B this gives "SELECT A, B FROM C WHERE A IS NOT
            // NULL AND B IS NOT NULL", plus " AND " and the extra condition when one is given.
            return string.Format("SELECT {0} FROM {1} WHERE {2}",
                string.Join(", ", propertyNames.ToArray<string>()),
                className,
                string.Join(" AND ", conditions.ToArray<string>()));
        }

        private static IEnumerable<string> CreateConditions(IEnumerable<string> propertyNames, string condition)
        {
            // Every selected property must be non-null, so the instances returned never hold null
            // for them. The ToString call in GetPropertyOfFirstEntry relies on this.
            var conditions = propertyNames.Select(propertyName => propertyName + " IS NOT NULL").ToList();

            // A null or empty condition adds nothing to the WHERE clause.
            if (!string.IsNullOrEmpty(condition)) 
                conditions.Add(condition);

            return conditions;
        }

        public int CountEntries(string wqlStatement)
        {
            // Counting enumerates the whole result set.
            return RunWqlStatement(wqlStatement).Count();
        }

        /// <summary>
        /// Runs a WQL statement on the current WMI instance.
        /// </summary>
        /// <returns>an iEnumerator of ManagementObjects that contain the result of the query.</returns>
        /// <exception cref="System.Management.ManagementException">will be thrown when the Windows Management Instrumentation service is paused or cannot be queried.</exception>
        public static IEnumerable<ManagementObject> RunWqlStatement(string wqlStatement)
        {
            // The pause check runs on every query and throws before any searcher is created.
            if (IsWmiServicePaused())
            {
                throw new ManagementException("The Windows Management Instrumentation service is currently paused. The WMI cannot be queried.");
            }

            try
            {
                using (var searcher = new ManagementObjectSearcher(wqlStatement))
                {
                    // Any exception raised while building the searcher or starting the query is
                    // reported as a ManagementException.
                    return from ManagementObject item in searcher.Get()
                           select item;
                }
            }
            catch (Exception exception)
            {
                throw new ManagementException(string.Format("The Windows Management Instrumentation service cannot be started ({0}).",
                    exception.Message));
            }
        }

        private static string GetPropertyOfFirstEntry(IEnumerable<ManagementObject> managementObjects,
            string propertyName)
        {
            var managementObject = managementObjects.FirstOrDefault();
            // No matching instance yields an empty string rather than null.
            return managementObject == null ? string.Empty : managementObject[propertyName].ToString();
        }

        /// <summary>
        /// Gets list of properties of class
        /// Useful method to get properties thats need to be automated over first or aggregated manually
        /// </summary>
        /// <param name="className">class name</param>
        /// <param name="propertiesName">list of parameters to fetch for Query(WQL) response </param>
        /// <param name="condition">condition satisfy to filter instances </param>
        /// <returns>IE of management objects</returns>
        public IEnumerable<ManagementObject> GetListOfPropertiesOfClass(string className, IEnumerable<string> propertiesName, string condition)
        {
            // The result is materialized into a list before it is returned.
            return RunWqlStatement(CreateWqlStatement(className, propertiesName.ToArray<string>(), condition)).ToList();
        }
    }
}
