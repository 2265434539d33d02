/*
 * Persists bundled-product entries in an XML file with a "bundles" root, with one "bundle" element
 * per serviceIdentifier attribute. AddBundledProduct writes or overwrites an entry's child
 * elements. GetBundledProducts rebuilds every valid entry through GetBundledProduct and its list
 * helpers. RemoveBundledProduct deletes an entry. Every file access runs under one static lock, so
 * all instances in the process take turns on the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IBundledProductsStorage))]
    public class BundledProductsStorage : IBundledProductsStorage
    {
        private const string BundlesTag = "bundles";
        private const string BundleTag = "bundle";
        private const string ServiceIdentifierAttribute = "serviceIdentifier";
        private const string DownloadUrlTag = "downloadUrl";
        private const string Base64EncodedLicenseKeyTag = "base64EncodedLicenseKey";
        private const string EmailTag = "email";
        private const string CommandLineParametersTag = "commandLineParameters";
        private const string ProcessStartBehaviorTag = "processStartBehavior";
        private const string ReturnCodesTag = "returnCodes";
        private const string ReturnCodeActionTag = "returnCodeAction";
        private const string CodeAttribute = "code";
        private const string ActionAttribute = "action";
        private const string BrowserExtensionDeployDataTag = "BrowserExtensionDeployData";
        private const string ExtensionInfoTag = "ExtensionInfo";
        private const string TypeAttribute = "type";
        private const string ValueTag = "value";
        private const string ForceDeploymentTag = "ForceDeployment";
        private const string UniqueServiceIdTag = "UniqueServiceId";
        private const string BundleIdTag = "BundleId";
        private const string ProductAcronymTag = "ProductAcronym";

        /// <summary>
        /// Static, so separate instances pointing at the same file still serialize their reads and
        /// writes.
        /// </summary>
        private static readonly object LockObject = new object();

        private readonly string xmlFilePath;

        [ImportingConstructor]
        public BundledProductsStorage()
        {
            // The default MEF path always uses BundledProducts.xml in the installation directory.
            xmlFilePath = OeProductInfo.Instance.MakeFullPathInInstallationDirectory("BundledProducts.xml");
        }

        // for testing purposes
        internal BundledProductsStorage(string xmlConfigFilePath)
        {
            xmlFilePath = xmlConfigFilePath;
        }

        #region IBundledProductsStorage members

        public void AddBundledProduct(string serviceIdentifier, string downloadUrl, string base64LicenseKey, string email, string commandLine,
            ProcessStartBehavior? processStartBehavior, List<ReturnCodeAction> returnCodeActions, List<BrowserDeploymentInfo> data, bool forceDeployment,
            string uniqueServiceId, string bundleId, string productAcronym)
        {
            lock (LockObject)
            using (var settingsDocument = new SettingsDocument(xmlFilePath, BundlesTag, null))
            {
                // Looks up the bundle by its serviceIdentifier attribute, so calling again with
                // the same identifier updates that entry rather than adding a second one.
                XElement bundleElement = settingsDocument.Root.GetElement(BundleTag, ServiceIdentifierAttribute,
                    serviceIdentifier);

                bundleElement.GetElement(DownloadUrlTag).SetValue(downloadUrl);

                // Optional strings are written only when non-empty, so passing null or "" leaves
                // any earlier stored value untouched instead of clearing it.
                if (!string.IsNullOrEmpty(base64LicenseKey))
                {
                    bundleElement.GetElement(Base64EncodedLicenseKeyTag).SetValue(
                    base64LicenseKey);
                }

                if (!string.IsNullOrEmpty(email))
                {
                    bundleElement.GetElement(EmailTag).SetValue(email);
                }

                if (!string.IsNullOrEmpty(commandLine))
                {
                    bundleElement.GetElement(CommandLineParametersTag).SetValue(commandLine);
                }

                if (processStartBehavior.HasValue)
                {
                    bundleElement.GetElement(ProcessStartBehaviorTag).SetValue(
                        processStartBehavior.ToString());
                }

                // A null list leaves stored return codes as they are. A non-null list replaces
                // them all, and an empty list clears them.
                if (returnCodeActions != null)
                {
                    XElement returnCodesNode = bundleElement.GetElement(ReturnCodesTag);
                    returnCodesNode.RemoveNodes();
                    foreach (ReturnCodeAction action in returnCodeActions)
                    {
                        var returnCodeNode = new XElement(ReturnCodeActionTag);
                        returnCodeNode.SetAttributeValue(CodeAttribute, action.Code);
                        returnCodeNode.SetAttributeValue(ActionAttribute, action.Action);
                        returnCodesNode.Add(returnCodeNode);
                    }
                }

                // Always written, as "True" or "False", which bool.TryParse reads back when
                // loading.
                bundleElement.GetElement(ForceDeploymentTag).SetValue(( forceDeployment).ToString());

                if (!string.IsNullOrEmpty(uniqueServiceId))
                {
                    bundleElement.GetElement(UniqueServiceIdTag).SetValue(
                        uniqueServiceId);
                }

                if (!string.IsNullOrEmpty(productAcronym))
                {
                    bundleElement.GetElement(ProductAcronymTag).SetValue(
                        productAcronym);
                }

                if (!string.IsNullOrEmpty(bundleId))
                {
                    bundleElement.GetElement(BundleIdTag).SetValue(
                        bundleId);
                }

                SetBrowserExtensionsDataElements(data, bundleElement);
            }
        }

        private void SetBrowserExtensionsDataElements(List<BrowserDeploymentInfo> data, XElement bundleElement)
        {
            // Same rule as return codes: null keeps the stored extension data, and any list
            // replaces it.
            if (data == null) return;

            XElement browserExtensionsDataElement = bundleElement.GetElement(BrowserExtensionDeployDataTag);
            browserExtensionsDataElement.RemoveNodes();
            foreach (BrowserDeploymentInfo deploymentInfo in data)
            {
                var extensionInfoNode = new XElement(ExtensionInfoTag);
                extensionInfoNode.SetAttributeValue(TypeAttribute, deploymentInfo.Type);
                // Each dictionary pair becomes its own value element carrying one attribute named
                // by the key, so keys must be valid XML names.
                foreach (var extensionValueKeyAndValue in deploymentInfo.Value)
                {
                    var extensionValueNode = new XElement(ValueTag);
                    extensionValueNode.SetAttributeValue(extensionValueKeyAndValue.Key, extensionValueKeyAndValue.Value);
                    extensionInfoNode.Add(extensionValueNode);
                }
                browserExtensionsDataElement.Add(extensionInfoNode);
            }
        }

        public List<BundledProduct> GetBundledProducts()
        {
            var bundledProducts = new List<BundledProduct>();
            // A missing file yields an empty list without taking the lock.
            if (!File.Exists(xmlFilePath))
            {
                return bundledProducts;
            }
            lock (LockObject)
            using (var settingsDocument = new SettingsDocument(xmlFilePath, BundlesTag, null))
            {
                // Descendants finds bundle elements at any depth. Entries that GetBundledProduct
                // rejects are skipped silently.
                foreach (XElement bundleElement in settingsDocument.Root.Descendants(BundleTag))
                {
                    var bundledProduct = GetBundledProduct(bundleElement);
                    if (bundledProduct != null)
                    {
                        bundledProducts.Add(bundledProduct);
                    }
                }
                return bundledProducts;
            }
        }

        public void RemoveBundledProduct(string serviceIdentifier)
        {
            // Removing from a missing file does nothing.
            if (!File.Exists(xmlFilePath))
            {
                return;
            }
            lock (LockObject)
            using (var settingsDocument = new SettingsDocument(xmlFilePath, BundlesTag, null))
            {
                // Unlike the lookup in AddBundledProduct, this passes StopExecution, and the
                // result is checked for null before removal.
                XElement bundleElement = settingsDocument.Root.GetElement(BundleTag, ServiceIdentifierAttribute,
                    serviceIdentifier, NodeNotFoundBehavior.StopExecution);
                if (bundleElement != null)
                {
                    bundleElement.Remove();
                }
            }
        }
        
        #endregion

        #region Utility methods

        /// <summary>
        /// Returns null, so the caller skips the entry, when the serviceIdentifier attribute or the
        /// downloadUrl element is missing. Every other field is optional and left null when absent.
        /// </summary>
        private BundledProduct GetBundledProduct(XElement bundleElement)
        {
            XAttribute serviceIdentifier = bundleElement.Attribute(ServiceIdentifierAttribute);
            if (serviceIdentifier == null)
            {
                return null;
            }

            XElement downloadUrlElement = GetFirstChildNode(bundleElement, DownloadUrlTag);
            if (downloadUrlElement == null)
            {
                return null;
            }

            XElement base64EncodedLicenseKeyElement = GetFirstChildNode(bundleElement, Base64EncodedLicenseKeyTag);
            XElement emailElement = GetFirstChildNode(bundleElement, EmailTag);
            XElement commandLineParametersElement = GetFirstChildNode(bundleElement, CommandLineParametersTag);
            XElement processStartBehaviorElement = GetFirstChildNode(bundleElement, ProcessStartBehaviorTag);
            XElement returnCodesElement = GetFirstChildNode(bundleElement, ReturnCodesTag);
            XElement browserExtensionsDataElement = GetFirstChildNode(bundleElement, BrowserExtensionDeployDataTag);
            XElement forceDeploymentElement = GetFirstChildNode(bundleElement, ForceDeploymentTag);
            XElement uniqueServiceIdElement = GetFirstChildNode(bundleElement, UniqueServiceIdTag);
            XElement bundleIdElement = GetFirstChildNode(bundleElement, BundleIdTag);
            XElement productAcronymElement = GetFirstChildNode(bundleElement, ProductAcronymTag);

            bool forceDeployment = false;
            // A missing or unparsable value leaves forceDeployment false, because bool.TryParse
            // sets its out value to false on failure.
            if (forceDeploymentElement != null)
            {
                bool.TryParse(forceDeploymentElement.Value, out forceDeployment);
            }

            ProcessStartBehavior? processStartBehavior = null;
            if (processStartBehaviorElement != null)
            {
                // Parsed case-insensitively, which also matches the enum name that
                // AddBundledProduct writes through ToString.
                EnumUtils<ProcessStartBehavior>.TryParse(
                    processStartBehaviorElement.Value, true, out processStartBehavior);
            }

            return new BundledProduct
                       {
                           ServiceIdentifier = serviceIdentifier.Value,
                           UniqueServiceId = uniqueServiceIdElement == null ? null : uniqueServiceIdElement.Value,
                           BundleId = bundleIdElement == null ? null : bundleIdElement.Value,
                           DownloadUri = downloadUrlElement.Value,
                           Base64EncodedLicenseKey = base64EncodedLicenseKeyElement == null ? null : base64EncodedLicenseKeyElement.Value,
                           Email = emailElement == null ? null : emailElement.Value,
                           CommandLineParameters = commandLineParametersElement == null
                                                       ? null
                                                       : commandLineParametersElement.Value,
                           ProcessStartBehavior = processStartBehavior,
                           ReturnCodeActions = GetReturnCodeActions(returnCodesElement),
                           BrowserDeploymentInfos = GetBrowserDeploymentInfos(browserExtensionsDataElement),
                           ForceDeployment = forceDeployment,
                           ProductAcronym = productAcronymElement == null ? null : productAcronymElement.Value
                       };
        }

        private List<ReturnCodeAction> GetReturnCodeActions(XElement returnCodesNode)
        {
            // Null means no returnCodes element. An element with no usable entries also returns
            // null, so a stored empty list reads back as null.
            if (returnCodesNode == null) return null;
            var returnCodeActions = new List<ReturnCodeAction>();
            foreach (XElement returnCodeActionNode in
                returnCodesNode.Elements(ReturnCodeActionTag))
            {
                XAttribute returnCodeAttribute = returnCodeActionNode.Attribute(CodeAttribute);
                XAttribute actionAttribute = returnCodeActionNode.Attribute(ActionAttribute);

                // Entries missing either attribute, or with either one empty, are skipped.
                if (returnCodeAttribute != null && !string.IsNullOrEmpty(returnCodeAttribute.Value) &&
                    actionAttribute != null && !string.IsNullOrEmpty(actionAttribute.Value))
                {
                    ReturnCodeActionEnum returnCodeActionEnum;
                    EnumUtils<ReturnCodeActionEnum>.TryParse(actionAttribute.Value,
                        ignoreCase: true, result: out returnCodeActionEnum);
                    var returnCodeAction = new ReturnCodeAction(returnCodeAttribute.Value, returnCodeActionEnum);
                    // With duplicate codes the later entry wins: two entries with code 5 leave
                    // only the second, moved to the end.
                    returnCodeActions.RemoveAll(r => r.Code == returnCodeAction.Code);
                    returnCodeActions.Add(returnCodeAction);
                }
            }

            if (!returnCodeActions.Any())
            {
                return null;
            }
            return returnCodeActions;
        }

        private List<BrowserDeploymentInfo> GetBrowserDeploymentInfos(XElement browserDeploymentInfosNode)
        {
            if (browserDeploymentInfosNode == null) return null;
            var browserDeploymentInfos = new List<BrowserDeploymentInfo>();
            foreach (XElement extensionInfoNode in browserDeploymentInfosNode.Elements(ExtensionInfoTag))
            {
                XAttribute typeAttribute = extensionInfoNode.Attribute(TypeAttribute);
                var setElements = extensionInfoNode.Elements(ValueTag);

                // An ExtensionInfo needs a non-empty type and at least one value element,
                // otherwise it is ignored.
                if (typeAttribute != null && !string.IsNullOrEmpty(typeAttribute.Value) &&
                    setElements.Count() != 0)
                {
                    var valueKeysAndValues = new Dictionary<string, string>();
                    // Attributes from all value elements are merged into one dictionary. A key
                    // that repeats across value elements makes Dictionary.Add throw an
                    // ArgumentException.
                    foreach (XAttribute attribute in setElements.Attributes())
                    {                                                          
                        valueKeysAndValues.Add(attribute.Name.LocalName, attribute.Value);
                    }

                    var browserDeploymentInfo = new BrowserDeploymentInfo { Type= typeAttribute.Value, Value= valueKeysAndValues };
                    // As with return codes, a later ExtensionInfo with the same type replaces an
                    // earlier one.
                    browserDeploymentInfos.RemoveAll(r => r.Type == browserDeploymentInfo.Type);
                    browserDeploymentInfos.Add(browserDeploymentInfo);
                }
            }
            if (!browserDeploymentInfos.Any())
            {
                return null;
            }
            return browserDeploymentInfos;
        }

        /// <summary>
        /// Searches all descendants, not just direct children, and returns the first match in
        /// document order or null.
        /// </summary>
        private XElement GetFirstChildNode(XElement parent, string childTagName)
        {
            var childNodes = parent.Descendants(childTagName);
            if (childNodes.Any())
            {
                return childNodes.ElementAt(0);
            }
            return null;
        }

        #endregion
    }
}
