// A resource string the tray reads that its generated resource class lacks.
namespace Dalrotia.OE.Systray.Properties
{
    internal partial class ResourcesEvreBexSystray
    {
        internal static string SendFeedbackButtonText => ResourceManager.GetString("SendFeedbackButtonText", resourceCulture);
    }
}
