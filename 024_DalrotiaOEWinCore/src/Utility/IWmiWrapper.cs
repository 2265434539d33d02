using System;
using System.Collections.Generic;
using System.Management;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// WMIWrapper interface
    /// </summary>
    public interface IWmiWrapper
    {
        /// <summary>
        /// Finds the first instance of a given class. Can then sort it by a given property.
        /// </summary>
        /// <param name="className">Class the Instance should be from.</param>
        /// <param name="propertyName">Specific property from the given entry.</param>
        /// <param name="propertyNameToSortBy">Property by which we sort the result.</param>
        /// <param name="propertyTypeToSortBy">Given type of which type the sort by property is.</param>
        /// <returns>Specified value of the first instance of 
     /// the given class and sort property. Returns empty string if the instance does not exist.</returns>
        string GetPropertyOfFirstInstanceOfClass(string className, string propertyName, string propertyNameToSortBy, Type propertyTypeToSortBy);

        /// <summary>
        /// Returns the value of a specified property of a given class.
        /// </summary>
        /// <param name="className">Class from where to get the instance from.</param>
        /// <param name="propertyName">Property we are interessted in.</param>
        /// <returns>Specified value of the first instance of the given class. Returns empty string if the instance does not exist.</returns>
        string GetPropertyOfFirstInstanceOfClass(string className, string propertyName);

        /// <summary>
        /// Method to select entries by the WQL statemants given.
        /// </summary>
        /// <param name="wqlStatement">Statement from where to select the entries.</param>
        /// <returns>0 if an exception is thrown or no entries were found. Number of found entries else.</returns>
        int CountEntries(string wqlStatement);

        /// <summary>
        /// Method to get a list of all the specified propeties of a given class.
        /// </summary>
        /// <param name="className">Class from where to get the properties from.</param>
        /// <param name="propertiesName">List of all properties we would like to have values to.</param>
        /// <param name="condition">Optional where condition</param>
        /// <returns>List of a list of name values.</returns>
        IEnumerable<ManagementObject> GetListOfPropertiesOfClass(string className, IEnumerable<string> propertiesName, string condition);
    }
}
