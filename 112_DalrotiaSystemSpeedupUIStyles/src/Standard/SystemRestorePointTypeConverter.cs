namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using Dalrotia.SystemSpeedup.UI.Resources.Text;

    /// <summary>
    /// Converter to convert a <see cref="SystemRestorePointType"/> to text
    /// </summary>
    public class SystemRestorePointTypeConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a SystemRestorePointType, null included, gets the Unknown text
            // below. The result is always a localized string and never null.
            if (value is SystemRestorePointType)
            {
                var resultValue = (SystemRestorePointType)value;
                switch (resultValue)
                {
                    case SystemRestorePointType.ApplicationInstall:
                        return Localization.SystemRestoreToolApplicationInstall;
                    case SystemRestorePointType.ApplicationUninstall:
                        return Localization.SystemRestoreToolApplicationUninstall;
                    case SystemRestorePointType.DeviceDriverInstall:
                        return Localization.SystemRestoreToolDeviceDriverInstall;
                    case SystemRestorePointType.ModifySettings:
                        return Localization.SystemRestoreToolModifySettings;
                    case SystemRestorePointType.Undo:
                        return Localization.SystemRestoreToolUndo;
                    case SystemRestorePointType.Manual:
                        return Localization.SystemRestoreToolManual;
                    // Any member not listed above, or a numeric value cast to the enum without a
                    // named member, also shows as Unknown. A newly added member needs its own case
                    // to get its own text.
                    default:
                        return Localization.SystemRestoreToolUnknown;
                }
            }

            return Localization.SystemRestoreToolUnknown;
        }

        /// <summary>
        /// Converts a value back.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding is one-way: text shown for a restore point type cannot be turned back
            // into the enum.
            throw new NotImplementedException();
        }
    }
}
