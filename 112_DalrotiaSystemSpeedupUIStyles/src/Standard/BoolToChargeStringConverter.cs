namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using Dalrotia.SystemSpeedup.UI.Resources.Text;

    /// <summary>
    /// Used to convert a bool to a battery charge string
    /// </summary>
    public class BoolToChargeStringConverter : BoolToValueConverter<string>
    {
        /// <summary>
        /// Initializes a new instance of the BoolToChargeStringConverter class.
        /// </summary>
        public BoolToChargeStringConverter()
        {
            // Both texts are wrapped in parentheses here, so the bound text shows the charging
            // state as a parenthesised suffix.
            this.FalseValue = string.Format("({0})", Localization.BatteryNotCharging);
            this.TrueValue = string.Format("({0})", Localization.BatteryCharging);           
        }
    }
}
