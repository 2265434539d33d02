/*
 * Stores bundled product records in an XML file with a "bundles" root, holding one "bundle"
 * element per service identifier whose child elements carry the download URL, license key, email,
 * command line, start behavior and return-code actions. Each public method takes one static lock
 * and then opens the file through a SettingsDocument in a using block, so calls from any instance
 * in the process run one at a time. Reading walks every bundle element and turns each into a
 * BundledProduct through GetBundledProduct, dropping entries that lack an identifier or a download
 * URL. GetBundledProducts and RemoveBundledProduct return early, without locking, when the file
 * does not exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class BundledProductsStorage : IBundledProductsStorage
    {
        const string BundlesTag = "bundles";
        const string BundleTag = "bundle";
        const string ServiceIdentifierAttribute = "serviceIdentifier";
        const string DownloadUrlTag = "downloadUrl";
        const string Base64EncodedLicenseKeyTag = "base64EncodedLicenseKey";
        const string EmailTag = "email";
        const string CommandLineParametersTag = "commandLineParameters";
        const string ProcessStartBehaviorTag = "processStartBehavior";
        const string ReturnCodesTag = "returnCodes";
        const string ReturnCodeActionTag = "returnCodeAction";
        const string CodeAttribute = "code";
        const string ActionAttribute = "action";
        /// <summary>
        /// Static, so the lock is shared by every instance in the process, even instances built
        /// with different file paths.
        /// </summary>
        static readonly object LockObject = new object();
        readonly string xmlFilePath;

        public BundledProductsStorage(string xmlConfigFilePath)
        {
            xmlFilePath = xmlConfigFilePath;
        }

        #region IBundledProductsStorage Members

        /// <summary>
        /// The download URL is set on every call. For a license key, email or command line that is
        /// null or empty, a null start behavior, or a null return-code list, no SetValue is made,
        /// so this call leaves any existing child with that tag unchanged.
        /// </summary>
        public void AddBundledProduct(string serviceIdentifier, string downloadUrl, string base64LicenseKey, string email, string commandLine,
            ProcessStartBehavior? processStartBehavior, List<ReturnCodeAction> returnCodeActions)
        {
            lock (LockObject)
            {
                using (SettingsDocument doc = new SettingsDocument(xmlFilePath, BundlesTag))
                {
                    XElement root = doc.Root;
                    XElement bundleElement = SettingsDocument.GetElement(root, BundleTag, ServiceIdentifierAttribute,
                                                            serviceIdentifier);
                    XElement downloadUrlElement = SettingsDocument.GetElement(bundleElement, DownloadUrlTag);
                    downloadUrlElement.SetValue(downloadUrl);
                    if (!string.IsNullOrEmpty(base64LicenseKey))
                    {
                        XElement licenseElement = SettingsDocument.GetElement(bundleElement, Base64EncodedLicenseKeyTag);
                        licenseElement.SetValue(base64LicenseKey);
                    }
                    if (!string.IsNullOrEmpty(email))
                    {
                        XElement emailElement = SettingsDocument.GetElement(bundleElement, EmailTag);
                        emailElement.SetValue(email);
                    }
                    if (!string.IsNullOrEmpty(commandLine))
                    {
                        XElement cmdLineElement = SettingsDocument.GetElement(bundleElement, CommandLineParametersTag);
                        cmdLineElement.SetValue(commandLine);
                    }
                    if (processStartBehavior != null)
                    {
                        XElement startBehaviorElement = SettingsDocument.GetElement(bundleElement, ProcessStartBehaviorTag);
                        // Writes the enum member name, which GetBundledProduct later parses back.
                        startBehaviorElement.SetValue(processStartBehavior.ToString());
                    }
                    if (returnCodeActions != null)
                    {
                        XElement returnCodeActionsElement = SettingsDocument.GetElement(bundleElement, ReturnCodesTag);
                        // Clears the earlier entries so the stored list replaces the old one
                        // instead of growing. An empty list leaves an empty returnCodes element,
                        // which GetReturnCodeActions reads back as null.
                        returnCodeActionsElement.RemoveNodes();
                        foreach (var returnCodeAction in returnCodeActions)
                        {
                            XElement newReturnCodeActionElement = new XElement(ReturnCodeActionTag);
                            // SetAttributeValue with a null value removes the attribute, so an
                            // entry with a null Code has no code attribute and is skipped when
                            // read.
                            newReturnCodeActionElement.SetAttributeValue(CodeAttribute, returnCodeAction.Code);
                            newReturnCodeActionElement.SetAttributeValue(ActionAttribute, returnCodeAction.Action);
                            returnCodeActionsElement.Add(newReturnCodeActionElement);
                        }
                    }
                }
            }
        }

        public List<BundledProduct> GetBundledProducts()
        {
            List<BundledProduct> bundledProductsList = new List<BundledProduct>();
            // A missing file yields an empty list, never null.
            if (!File.Exists(xmlFilePath))
            {
                return bundledProductsList;
            }
            lock (LockObject)
            {
                using (SettingsDocument doc = new SettingsDocument(xmlFilePath, BundlesTag))
                {
                    XElement root = doc.Root;
                    // Descendants matches bundle elements at any depth, not only direct children
                    // of the root.
                    IEnumerable<XElement> bundleElements = root.Descendants(BundleTag);
                    foreach (XElement bundleElement in bundleElements)
                    {
                        var bundledProduct = GetBundledProduct(bundleElement);
                        if (bundledProduct != null)
                        {
                            bundledProductsList.Add(bundledProduct);
                        }
                    }
                    return bundledProductsList;
                }
            }
        }

        public void RemoveBundledProduct(string serviceIdentifier)
        {
            if (!File.Exists(xmlFilePath))
            {
                return;
            }
            lock (LockObject)
            {
                using (SettingsDocument doc = new SettingsDocument(xmlFilePath, BundlesTag))
                {
                    XElement root = doc.Root;
                    XElement bundleElement = SettingsDocument.GetElement(root, BundleTag, ServiceIdentifierAttribute, serviceIdentifier, NodeNotFoundBehavior.LogAndReturnNull);
                    if (bundleElement != null)
                    {
                        bundleElement.Remove();
                    }
                }
            }
        }
        #endregion

        #region Xml Helper
        /// <summary>
        /// Returns null when the serviceIdentifier attribute or the downloadUrl element is missing.
        /// Every other field is optional and becomes null when its element is absent.
        /// </summary>
        BundledProduct GetBundledProduct(XElement bundleElement)
        {
            var serviceIdentifierAttribute = bundleElement.Attribute(ServiceIdentifierAttribute);
            if (serviceIdentifierAttribute == null)
            {
                return null;
            }

            // GetFirstChildNode searches all descendants, so a matching tag nested deeper inside
            // the bundle is also found.
            var downloadUrlElement = GetFirstChildNode(bundleElement, DownloadUrlTag);
            if (downloadUrlElement == null)
            {
                return null;
            }

            var licenseElement = GetFirstChildNode(bundleElement, Base64EncodedLicenseKeyTag);
            var emailElement = GetFirstChildNode(bundleElement, EmailTag);
            var commandLineElement = GetFirstChildNode(bundleElement, CommandLineParametersTag);
            var processStartBehaviorElement = GetFirstChildNode(bundleElement, ProcessStartBehaviorTag);
            var returnCodesElement = GetFirstChildNode(bundleElement, ReturnCodesTag);

            // A null returnCodes element passes straight through and yields null.
            var returnCodeActions = GetReturnCodeActions(returnCodesElement);

            var bundledProduct = new BundledProduct()
            {
                ServiceIdentifier = serviceIdentifierAttribute.Value,
                DownloadUri = downloadUrlElement.Value,
                Base64EncodedLicenseKey = licenseElement == null ? null : licenseElement.Value,
                Email = emailElement == null ? null : emailElement.Value,
                CommandLineParameters = commandLineElement == null ? null : commandLineElement.Value,
                ProcessStartBehavior = processStartBehaviorElement == null ? null : EnumUtils<ProcessStartBehavior>.NullParse(processStartBehaviorElement.Value, true),
                ReturnCodeActions = returnCodeActions,
            };

            return bundledProduct;
        }

        /// <summary>
        /// Skips entries whose code or action attribute is missing or empty. The action text is
        /// parsed with ReturnCodeActionEnum.None given as the fallback value.
        /// </summary>
        List<ReturnCodeAction> GetReturnCodeActions(XElement returnCodesNode)
        {
            if (returnCodesNode == null)
            {
                return null;
            }
            List<ReturnCodeAction> returnCodeActionList = new List<ReturnCodeAction>();
            var returnCodeActionNodes = returnCodesNode.Elements(ReturnCodeActionTag);
            foreach (var returnCodeActionNode in returnCodeActionNodes)
            {
                var codeAttribute = returnCodeActionNode.Attribute(CodeAttribute);
                var actionAttribute = returnCodeActionNode.Attribute(ActionAttribute);
                if (codeAttribute == null || string.IsNullOrEmpty(codeAttribute.Value) || actionAttribute == null || string.IsNullOrEmpty(actionAttribute.Value))
                    continue;
                var returnCodeAction = new ReturnCodeAction(codeAttribute.Value, EnumUtils<ReturnCodeActionEnum>.TryParse(actionAttribute.Value, ReturnCodeActionEnum.None, true));
                // Duplicate codes keep only the last entry. For example, code "0" with action A
                // and then code "0" with action B leaves one "0"/B entry, moved to the end of the
                // list.
                returnCodeActionList.RemoveAll(r => r.Code == returnCodeAction.Code);
                returnCodeActionList.Add(returnCodeAction);
            }
            // Both an empty returnCodes element and one whose entries were all skipped give null,
            // the same as a missing element.
            return returnCodeActionList.Any() ? returnCodeActionList : null;
        }

        /// <summary>
        /// Returns the first match in document order, or null when there is none.
        /// </summary>
        XElement GetFirstChildNode(XElement parent, string childTagName)
        {
            var elements = parent.Descendants(childTagName);
            return elements.Any() ? elements.ElementAt(0) : null;
        }
        #endregion
    }
}
