/*
 * Holds the fixed lists of files that make up the launcher install, each as an absolute path under
 * the application's base directory, plus a lookup of expected hash text for selected files. All
 * three collections are built once, when the class is first used, from
 * AppDomain.CurrentDomain.BaseDirectory, so they always point at the folder the running process
 * was loaded from. The three public getters hand out the stored instances themselves without
 * copying them or touching the disk. Whether a listed file exists, or matches its hash, is left to
 * callers. Paths from the assembly list can be used as keys in the hash lookup, because both are
 * built with the same Path.Combine call.
 */
using System.Collections.ObjectModel;

namespace Dalrotia.OE.Shared
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Static and stateless apart from its readonly fields. Every field initializer runs once, in
    /// declaration order, during type initialization. As a result, the paths reflect the base
    /// directory at that moment and do not follow any later change.
    /// </summary>
    public static class LauncherFiles
    {
        #region endpoints
        /// <summary>
        /// Lists 35 entries in declaration order, mixing .exe and .dll names, all directly in the
        /// base directory with no subfolders. Path.Combine adds a separator only when the base
        /// lacks one: base "&lt;base&gt;\" plus "NLog.dll" gives "&lt;base&gt;\NLog.dll". The list
        /// is wrapped in a ReadOnlyCollection and the inner List is never exposed, so callers can
        /// read and enumerate it but cannot add, remove or reorder entries.
        /// </summary>
        private static readonly ReadOnlyCollection<string> AssembliesAbsoluteFilePaths = new ReadOnlyCollection<string>(
            new List<string>()
            {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Messenger.exe"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.ServiceHost.exe"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Systray.exe"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystrayStartTrigger.exe"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Acp.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Acp.Common.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Acp.Resources.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Acp.Caching.LiteDb.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.FileDownloader.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Mixpanel.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.AvConnector.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.AvConnector.Interface.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.BrowserExtension.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.Communicator.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.Communicator.Interface.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.NativeCore.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.Ui.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.UiCore.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.WinCore.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.WinCore.Interface.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Interop.SHDocVw.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Interop.UPNPLib.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mshtml.interop.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "msvcp120.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "msvcr120.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NLog.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceStack.Text.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "System.ComponentModel.Composition.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "System.Data.SQLite.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebSocket4Net.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Common.Core.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Connect.Plugin.Interface.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Newtonsoft.Json.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ionic.Zip.Reduced.dll"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LiteDb.dll")
            });

        /// <summary>
        /// Maps an absolute file path to an expected hash, stored as text of dash-separated
        /// uppercase hex pairs. It holds a single entry, and that key is built exactly like the
        /// matching entry in the assembly list, so looking up that list item returns it. The
        /// dictionary uses the default ordinal, case-sensitive comparer, so a path spelled with
        /// different letter case, or with a different separator, will not match. Files with no
        /// entry simply have no key here, and TryGetValue or ContainsKey is needed to avoid a
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> AssembliesHashes = new Dictionary<string, string>
        {            
            { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ionic.Zip.Reduced.dll"), "88-A2-51-38-D0-A4-91-E5-EE-27-49-92-06-E0-5B-8C-50-1D-A0-C7-3A-D2-B3-E2-3D-70-E8-10-A0-9B-FC-1B-70-18-17-DE-7F-22-C9-F0-B9-F8-1F-90-23-5F-E5-EE-AD-D1-12-77-30-35-A1-1F-01-70-6E-AC-36-4B-34-BC" }
        };

        /// <summary>
        /// Lists the files of the HTML user interface: the index page, stylesheets, view and
        /// template fragments, fonts, scripts and images. The relative parts use backslash
        /// separators and the "htmlui" root, so each result looks like
        /// "&lt;base&gt;\htmlui\css\launcher.ui-1.0.0.min.css". Several items come in pairs, such
        /// as an "-ie8" variant or a "_hovered" image, and each variant is its own separate entry.
        /// The collection is read-only for callers and keeps this declaration order.
        /// </summary>
        private static readonly ReadOnlyCollection<string> UiFilesAbsolutePath = new ReadOnlyCollection<string>(
            new List<string>
            {
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "htmlui\\index.html" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\css\\launcher.ui-1.0.0.min.css"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\css\\launcher.ui-1.0.0-ie8.min.css"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\css\\launcher.ui-vendor-1.0.0.min.css"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\css\\partner-1.0.0.min.css"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\header.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\icon.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\icon-ie8.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\my_devices.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\headerProfile.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\headerUpgrade.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\services_rows.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\status.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\tabs.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\upgrade_banner.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\wait_overlay.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\no_internet_connection_tab_content.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\adding_device_wizard.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\multiple_install_button.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\deviceWizardViews\\add_device_view.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\deviceWizardViews\\main_view.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\deviceWizardViews\\send_mail_dialog.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\deviceWizardViews\\send_sms_dialog.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\deviceWizardViews\\success.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\modal_dialog.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\ftu_tour.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\banner.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\popup_register.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\register_button_tooltip.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\marketing_card.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\user_confirmation.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\directives\\licenses.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\templates\\freeLicenseRow.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\templates\\licenseRow.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\views\\templates\\paidLicenseRow.html"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\fonts\\Dalrotia-Connect.eot" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\fonts\\Dalrotia-Connect.ttf" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\fonts\\Dalrotia-Connect.woff" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\fonts\\KievitWeb-Light.eot" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\fonts\\KievitWeb-Light.woff" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\fonts\\KievitWebPro-Book.eot" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\fonts\\KievitWebPro-Book.woff" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\fonts\\KievitWebPro-Medi.eot" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\fonts\\KievitWebPro-Medi.woff" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\js\\launcher.ui-1.0.0.min.js" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\js\\launcher.ui-vendor-1.0.0.min.js" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\logo.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\connection_error.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\spin.gif" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\mobile_mail_installed.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\mobile_mail_link_clicked.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\mobile_mail_received.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\desktop_mail_installed.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\desktop_mail_link_clicked.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\desktop_mail_received.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\sms_installed.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\sms_link_clicked.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\sms_received.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\upgrade_banner.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\close.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\close_hovered.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\help.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\help_hovered.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\minimise.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\minimise_hovered.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\gift_light.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\shadow.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\gift_red.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\white_opacity.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\icons_inapp_promo.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\popup_banner_background.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\tools.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\devices.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\card.png" ),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\register_button_tooltip.png"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\bulb-icon-hover.png"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\bulb-icon-neutral.png"),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"htmlui\\symbol\\png\\uservoice-logo.png")
            });
        #endregion endpoints

        #region public methods
        /// <summary>
        /// Returns the assembly path list built during type initialization. It performs no file
        /// system access.
        /// </summary>
        public static ReadOnlyCollection<string> GetAbsolutePathOfAllAssemblies()
        {
            // Every call returns the same ReadOnlyCollection instance, so reference comparison
            // between calls is true.
            return AssembliesAbsoluteFilePaths;
        }

        /// <summary>
        /// Returns the absolute paths of the HTML interface files, in the order they are declared.
        /// </summary>
        public static ReadOnlyCollection<string> GetAbsolutePathOfAllUiFiles()
        {
            // The same read-only instance is shared by all callers, and nothing here recomputes
            // it.
            return UiFilesAbsolutePath;
        }

        /// <summary>
        /// Returns the path-to-hash lookup itself rather than a copy, typed as a plain Dictionary.
        /// Any entry a caller adds or removes through it is seen by every later caller in the
        /// process.
        /// </summary>
        public static Dictionary<string, string> GetAssembliesHashes()
        {
            // The lookup holds one entry, so a caller iterating it visits only that file.
            return AssembliesHashes;
        }
        #endregion  public methods
    }
}
