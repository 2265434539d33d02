/*
 * Checks a parsed JSON object against the required data members of ServiceModel. Validate walks
 * each public property of that type and keeps those whose DataMember attribute sets IsRequired. It
 * throws ServiceModelValidationException, naming the property, as soon as a matching key is
 * missing or its value is null or empty.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Serialization;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;
using System.Reflection;
using System;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(IServiceModelValidator))]
    public class ServiceModelValidator : IServiceModelValidator
    {
        public void Validate(JsonObject jsonObject)
        {
            var serviceModelType = typeof(ServiceModel);
            foreach (PropertyInfo propertyInfo in serviceModelType.GetProperties())
                ValidateDataMembers(jsonObject, propertyInfo);
        }

        private void ValidateDataMembers(JsonObject jsonObject, PropertyInfo propertyInfo)
        {
            var dataMemberAttributes = propertyInfo.GetCustomAttributes(typeof(DataMemberAttribute), false);
            foreach (DataMemberAttribute dataMemberAttr in dataMemberAttributes)
                if (dataMemberAttr.IsRequired)
                    ValidateRequiredDataMember(jsonObject, propertyInfo, dataMemberAttr);
        }

        private void ValidateRequiredDataMember(JsonObject jsonObject, PropertyInfo propertyInfo, DataMemberAttribute dataMemberAttr)
        {
            // The JSON key is the attribute's Name when set, otherwise the property name; e.g.
            // [DataMember(Name = "id", IsRequired = true)] on a property Id looks for "id".
            string dataMemberName = String.IsNullOrEmpty(dataMemberAttr.Name) ? propertyInfo.Name : dataMemberAttr.Name;
            // Keys match case-insensitively; if two keys differ only by case, SingleOrDefault
            // throws InvalidOperationException instead of returning one.
            var memberKey = jsonObject.Keys.SingleOrDefault(k => k.Equals(dataMemberName, StringComparison.OrdinalIgnoreCase));
            if (memberKey == null)
                throw new ServiceModelValidationException(propertyInfo.Name, jsonObject);
            if (string.IsNullOrEmpty(jsonObject[memberKey]))
                throw new ServiceModelValidationException(propertyInfo.Name, jsonObject);
        }
    }
}
