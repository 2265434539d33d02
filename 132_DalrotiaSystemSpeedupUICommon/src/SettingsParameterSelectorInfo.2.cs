/*
 * Choice row that exposes an Options object for the view; storage, conversion and change handling
 * come unchanged from SettingsParameterInfo, so its value is kept as a string.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using System.Windows;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class SettingsParameterSelectorInfo : SettingsParameterInfo
    {
        #region Properties

        public object Options { get; set; }

        #endregion

        #region Constructor

        public SettingsParameterSelectorInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.Selector;
        }

        #endregion
    }
}
