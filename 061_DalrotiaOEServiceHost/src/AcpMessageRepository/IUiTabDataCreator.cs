using Dalrotia.Acp.Messages;
using Dalrotia.OE.WinCore.AcpMessageProvider;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    /// <summary>
    /// Builds the individual tabs for the UI tab repository. Any method may return null, and the
    /// repository then leaves that tab out.
    /// </summary>
    public interface IUiTabDataCreator
    {
        /// <summary>
        /// Creates a tab item, meant to be displayed as a "This Computer" tab.
        /// </summary>
        /// <param name="isBigUi">parameter to determine if the installed UI is the Big UI</param>
        /// <returns> 
        /// An <see cref="AcpMessageData{T}"/> containing the <see cref="UiTabData"/> of the tab.
        /// </returns>
        AcpMessageData<UiTabData> CreateThisComputerTab(bool isBigUi);
        
        /// <summary>
        /// Creates a tab item, meant to be displayed as a "My Devices" tab.
        /// </summary>
        /// <returns> 
        /// An <see cref="AcpMessageData{T}"/> containing the <see cref="UiTabData"/> of the tab.
        /// </returns>
        AcpMessageData<UiTabData> CreateMyDevicesTab();

        /// <summary>
        /// Creates a tab item, meant to be displayed in the left side of tabs.
        /// </summary>
        /// <returns> 
        /// An <see cref="AcpMessageData{T}"/> containing the <see cref="UiTabData"/> of the tab.
        /// </returns>
        AcpMessageData<UiTabData> GetLeftTab();

        /// <summary>
        /// Creates a tab item, meant to be displayed in the renewal-oriented dynamic location.
        /// </summary>
        /// <param name="style">The style name of the tab, e.g. <c>style.ui.buttons.attention</c> or
        /// <c>style.ui.buttons.warning</c>.</param>
        /// <returns>
        /// An <see cref="AcpMessageData{T}"/> containing the <see cref="UiTabData"/> of the renewal tab.
        /// </returns>
        AcpMessageData<UiTabData> GetRenewalTab(string style);
    }
}
