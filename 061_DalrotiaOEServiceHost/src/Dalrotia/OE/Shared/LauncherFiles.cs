/*
 * Holds three fixed tables of files under the application's base directory: the executables and
 * libraries, the pages, styles, fonts, scripts and images of the HTML interface, and an expected
 * hash for one library. Each path is built once, when the type is first initialized, by joining
 * AppDomain.CurrentDomain.BaseDirectory with a relative name. Every entry is therefore absolute
 * and tied to the directory the running process was loaded from. The three public getters hand out
 * these tables as they are. Nothing here opens or reads the files, or checks whether they exist.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Dalrotia.OE.Shared
{
    /// <summary>
    /// All state lives in static readonly fields, so the type initializer builds it once per
    /// application domain and every caller shares it. The base directory is read at that moment and
    /// not again, so the paths never follow a later change.
    /// </summary>
    public static class LauncherFiles
    {
        /// <summary>
        /// There are thirty-five entries: four .exe files and thirty-one .dll files, some of them
        /// third-party and native runtime libraries. The List is reachable only through this
        /// ReadOnlyCollection, so its contents and order never change after initialization.
        /// Path.Combine adds a separator when BaseDirectory lacks a trailing one and leaves it
        /// alone when present. It does not check that the file exists. Names keep the casing
        /// written here, which matters for string comparisons even where the file system ignores
        /// case. The Ionic.Zip.Reduced.dll entry is built from the same expression as the hash key
        /// below, so both strings are equal.
        /// </summary>
        private static readonly ReadOnlyCollection<string> AssembliesAbsoluteFilePaths = new ReadOnlyCollection<string>(
            new List<string>
                {
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Messenger.exe"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.ServiceHost.exe"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Systray.exe"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystrayStartTrigger.exe"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Acp.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Acp.Common.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Acp.Resources.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Acp.Caching.LiteDb.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.FileDownloader.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Mixpanel.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.AvConnector.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.AvConnector.Interface.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.BrowserExtension.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.Communicator.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.Communicator.Interface.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.NativeCore.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.Ui.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.UiCore.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.WinCore.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.OE.WinCore.Interface.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Interop.SHDocVw.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Interop.UPNPLib.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Mshtml.interop.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "msvcp120.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "msvcr120.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "NLog.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ServiceStack.Text.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "System.ComponentModel.Composition.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "System.Data.SQLite.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "WebSocket4Net.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Common.Core.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Connect.Plugin.Interface.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Newtonsoft.Json.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Ionic.Zip.Reduced.dll"),
                    Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "LiteDb.dll")
                });

        /// <summary>
        /// The relative parts contain backslashes, and Path.Combine passes them through unchanged,
        /// so every entry is a Windows-style path. For example, a base directory D with a trailing
        /// separator and "htmlui\\css\\partner-1.0.0.min.css" gives D followed by
        /// htmlui\css\partner-1.0.0.min.css. Asset names with version numbers in them, such as the
        /// 1.0.0 styles and scripts, are fixed strings. Renaming or re-versioning a built file
        /// therefore needs the matching edit here, or the list will name a file that is not there.
        /// Several items come in alternative forms: ie8 variants and fonts in more than one format.
        /// </summary>
        private static readonly ReadOnlyCollection<string> UiFilesAbsolutePath = new ReadOnlyCollection<string>(new List<string>
        {
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\index.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\css\\launcher.ui-1.0.0.min.css"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\css\\launcher.ui-1.0.0-ie8.min.css"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\css\\launcher.ui-vendor-1.0.0.min.css"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\css\\partner-1.0.0.min.css"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\header.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\icon.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\icon-ie8.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\my_devices.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\headerProfile.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\headerUpgrade.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\services_rows.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\status.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\tabs.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\upgrade_banner.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\wait_overlay.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\no_internet_connection_tab_content.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\adding_device_wizard.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\multiple_install_button.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\deviceWizardViews\\add_device_view.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\deviceWizardViews\\main_view.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\deviceWizardViews\\send_mail_dialog.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\deviceWizardViews\\send_sms_dialog.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\deviceWizardViews\\success.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\modal_dialog.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\ftu_tour.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\banner.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\popup_register.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\register_button_tooltip.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\marketing_card.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\user_confirmation.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\directives\\licenses.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\templates\\freeLicenseRow.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\templates\\licenseRow.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\views\\templates\\paidLicenseRow.html"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\fonts\\Dalrotia-Connect.eot"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\fonts\\Dalrotia-Connect.ttf"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\fonts\\Dalrotia-Connect.woff"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\fonts\\KievitWeb-Light.eot"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\fonts\\KievitWeb-Light.woff"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\fonts\\KievitWebPro-Book.eot"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\fonts\\KievitWebPro-Book.woff"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\fonts\\KievitWebPro-Medi.eot"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\fonts\\KievitWebPro-Medi.woff"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\js\\launcher.ui-1.0.0.min.js"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\js\\launcher.ui-vendor-1.0.0.min.js"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\logo.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\connection_error.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\spin.gif"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\mobile_mail_installed.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\mobile_mail_link_clicked.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\mobile_mail_received.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\desktop_mail_installed.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\desktop_mail_link_clicked.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\desktop_mail_received.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\sms_installed.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\sms_link_clicked.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\sms_received.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\upgrade_banner.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\close.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\close_hovered.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\help.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\help_hovered.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\minimise.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\minimise_hovered.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\gift_light.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\shadow.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\gift_red.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\white_opacity.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\icons_inapp_promo.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\popup_banner_background.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\tools.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\devices.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\card.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\register_button_tooltip.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\bulb-icon-hover.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\bulb-icon-neutral.png"),
                        Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "htmlui\\symbol\\png\\uservoice-logo.png")
        });

        /// <summary>
        /// The key is the absolute path of one library, and the value is text of sixty-four
        /// uppercase hexadecimal pairs joined by hyphens. Only one assembly path has an entry, so
        /// looking up any other path from the list finds nothing. Use TryGetValue or ContainsKey,
        /// because the indexer throws KeyNotFoundException for a missing key. The default comparer
        /// is ordinal and case-sensitive: a path built with different casing or separators will not
        /// match, even if it points at the same file. A computed digest must be written in this
        /// same hyphenated uppercase form, or compared in a way that ignores those differences.
        /// </summary>
        private static readonly Dictionary<string, string> AssembliesHashes = new Dictionary<string, string>
        {
            {Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Ionic.Zip.Reduced.dll"), "88-A2-51-38-D0-A4-91-E5-EE-27-49-92-06-E0-5B-8C-50-1D-A0-C7-3A-D2-B3-E2-3D-70-E8-10-A0-9B-FC-1B-70-18-17-DE-7F-22-C9-F0-B9-F8-1F-90-23-5F-E5-EE-AD-D1-12-77-30-35-A1-1F-01-70-6E-AC-36-4B-34-BC"}
        };

        /// <summary>
        /// Returns the same read-only wrapper every time, with no copy made, so repeated calls are
        /// cheap and all callers see the same sequence.
        /// </summary>
        public static ReadOnlyCollection<string> GetAbsolutePathOfAllAssemblies()
        {
            // The wrapper rejects changes: Add, Remove or an index setter reached through IList
            // throws NotSupportedException.
            return AssembliesAbsoluteFilePaths;
        }

        /// <summary>
        /// Works the same way as the assembly getter, returning one shared read-only list of the
        /// interface files built at type initialization.
        /// </summary>
        public static ReadOnlyCollection<string> GetAbsolutePathOfAllUiFiles()
        {
            // Callers get absolute paths in the declared order. Nothing here filters out files
            // that are not on disk.
            return UiFilesAbsolutePath;
        }

        /// <summary>
        /// Unlike the other two getters, this returns the live Dictionary instead of a read-only
        /// view or a copy.
        /// </summary>
        public static Dictionary<string, string> GetAssembliesHashes()
        {
            // Because the same instance is handed out, any Add, Remove or overwrite by one caller
            // is seen by every later caller and by the type itself. Dictionary supports concurrent
            // readers only, so writing while another thread reads is not supported.
            return AssembliesHashes;
        }
    }
}
