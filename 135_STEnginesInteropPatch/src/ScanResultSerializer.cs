/*
 * Turns a ScanResult into a UTF-8 XML document held in a MemoryStream that is returned rewound to
 * its start. ToRawFormatXmlStream writes a PatchScan root carrying scan metadata, one Machine
 * element per scanned machine, and, under each successfully scanned machine, an InstalledProducts
 * list of Product elements. Each product's missing patches, then its not-missing and installed
 * patches, pass through SerializeReportablePatches to SerializeReportablePatch, which emits one
 * Bulletin element apiece. Every method writes through the same XmlWriter, so each start call must
 * be matched by an end call in nesting order or later elements land under the wrong parent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using ST.Core;

namespace ST.Engines.Interop.Patch {
    public static class ScanResultSerializer {

        /// <summary>
        /// Throws through Argument.NotNull when scanResult is null, before any stream exists. On
        /// success the caller owns the returned stream and must dispose it; if writing throws, the
        /// stream is disposed here and the exception propagates.
        /// </summary>
        public static Stream ToRawFormatXmlStream(ScanResult scanResult) {
            Argument.NotNull( scanResult, nameof(scanResult) );
            var writerSettings = new XmlWriterSettings {
                Encoding = System.Text.Encoding.UTF8
            };
            // Only a starting capacity; the MemoryStream grows as the document does.
            var stream = new MemoryStream( 8196 );
            try {
                // Disposing the writer at the end of this block flushes buffered output into the
                // stream; a writer created over a Stream leaves that stream open by default, so it
                // can still be rewound and returned.
                using ( XmlWriter writer = XmlWriter.Create( stream, writerSettings ) ) {
                    // Writes the XML declaration with standalone="yes".
                    writer.WriteStartDocument( true );
                    writer.WriteStartElement( "PatchScan" );
                    // The attribute is left out when the token holds no value; otherwise its bytes
                    // are Base64 encoded.
                    if ( scanResult.CompletionToken.GetValue() != null ) {
                        writer.WriteAttributeString("CompletionToken", Convert.ToBase64String( scanResult.CompletionToken.GetValue()));
                    }
                    writer.WriteAttributeString( "ScannedBySid", scanResult.ScanClientSecurityIdentifier );
                    writer.WriteAttributeString( "ScannerVersion", scanResult.ScannerVersion.ToString() );
                    // RoundtripKind keeps the value's DateTimeKind, so a Utc-kind value is written
                    // with a trailing Z and reads back as UTC.
                    writer.WriteAttributeString( "XMLRevisionDate", XmlConvert.ToString( scanResult.ContentRevisionDateTimeUtc, XmlDateTimeSerializationMode.RoundtripKind ) );
                    writer.WriteAttributeString( "XMLVersion", scanResult.ContentVersion.ToString() );
                    writer.WriteAttributeString( "utcStartDate", XmlConvert.ToString( scanResult.ScanStartDateTimeUtc, XmlDateTimeSerializationMode.RoundtripKind ) );
                    writer.WriteAttributeString( "utcEndDate", XmlConvert.ToString( scanResult.ScanEndDateTimeUtc, XmlDateTimeSerializationMode.RoundtripKind ) );
                    writer.WriteAttributeString( "ScanningDomain", scanResult.ScanHostDomainName );
                    writer.WriteAttributeString( "ScanningMachine", scanResult.ScanHostMachineName );
                    foreach ( MachineResult machineResult in scanResult.ScannedMachineResults ) {
                        writer.WriteStartElement( "Machine" );
                        if ( !string.IsNullOrEmpty( machineResult.Name ) ) {
                            writer.WriteAttributeString( "Name", machineResult.Name );
                        }
                        if ( !machineResult.IPAddress.Equals( System.Net.IPAddress.None ) &&
                             !machineResult.IPAddress.Equals( System.Net.IPAddress.IPv6None ) ) {
                            writer.WriteAttributeString( "IP", machineResult.IPAddress.ToString() );
                        }
                        if ( !string.IsNullOrEmpty( machineResult.DomainName ) ) {
                            writer.WriteAttributeString( "Domain", machineResult.DomainName );
                        }
                        // A non-zero result code means the machine was not scanned: only
                        // NotScanned with its Reason is written, and no Server, machineType or
                        // product data follow.
                        if ( machineResult.ScanResultCode != 0 ) {
                            writer.WriteStartElement( "NotScanned" );
                            writer.WriteAttributeString( "Reason", machineResult.ScanResultNote );
                            writer.WriteEndElement();

                            // Closes the Machine element here because continue skips the two end
                            // calls at the bottom of the loop; without it the next Machine would
                            // nest inside this one.
                            writer.WriteEndElement();
                            continue;
                        }
                        writer.WriteAttributeString( "Server", XmlConvert.ToString( machineResult.IsServer ) );
                        writer.WriteAttributeString( "machineType", XmlConvert.ToString( machineResult.MachineType ) );
                        // InstalledProducts is written even when the product list is empty or
                        // every product is ignored, giving an empty element.
                        writer.WriteStartElement( "InstalledProducts" );
                        foreach ( ProductResult productResult in machineResult.ProductsResult ) {
                            if ( productResult.IgnoreThisProduct ) {
                                continue;
                            }
                            writer.WriteStartElement( "Product" );
                            if ( productResult.IsOperatingSystem ) {
                                writer.WriteAttributeString( "IsOperatingSystem", "true" );
                            }
                            if ( productResult.IsCustomProduct ) {
                                writer.WriteAttributeString( "Custom", "true" );
                            }
                            // Lower-case hexadecimal padded to four digits with invariant culture;
                            // for example a ProductRegion of 1033 is written as "0409".
                            writer.WriteAttributeString( "LangID", string.Format( CultureInfo.InvariantCulture, "{0:x4}", productResult.ProductRegion ) );
                            writer.WriteAttributeString( "ProductXMLID", XmlConvert.ToString( productResult.Id ) );
#pragma warning disable CS0612 // Type or member is obsolete - backwards compatibility
                            writer.WriteAttributeString( "ProductUid", XmlConvert.ToString( productResult.Uid ) );
#pragma warning restore CS0612 // Type or member is obsolete - backwards compatibility
                            writer.WriteAttributeString( "ProductName", productResult.ProductName );
                            writer.WriteAttributeString( "SPName", productResult.DetectedServicePackName );
                            writer.WriteAttributeString( "SPUid", XmlConvert.ToString( productResult.DetectedServicePackUid ) );
                            writer.WriteAttributeString( "Ordinal", XmlConvert.ToString( productResult.DetectedSPOrdinal ) );
                            // IsDetectedServicePackLatest is written as "true" or "false";
                            // LatestServicePackUid appears only in the false case and only when it
                            // is not Guid.Empty.
                            if ( productResult.IsDetectedServicePackLatest ) {
                                writer.WriteAttributeString( "IsDetectedServicePackLatest", "true" );
                            }
                            else {
                                writer.WriteAttributeString( "IsDetectedServicePackLatest", "false" );
                                if ( productResult.LatestServicePackUid != Guid.Empty ) {
                                    writer.WriteAttributeString( "LatestServicePackUid", XmlConvert.ToString( productResult.LatestServicePackUid ) );
                                }
                            }
                            if ( !string.IsNullOrEmpty( productResult.InstanceName ) ) {
                                writer.WriteAttributeString( "Instance", productResult.InstanceName );
                            }
                            // availableServicePacks is omitted entirely when there are no
                            // applicable service packs, rather than written empty.
                            if ( 0 < productResult.ApplicableServicePacks.Count ) {
                                writer.WriteStartElement( "availableServicePacks" );
                                foreach ( ReportableServicePack servicePack in productResult.ApplicableServicePacks ) {
                                    writer.WriteStartElement( "servicePack" );
                                    writer.WriteAttributeString( "ordinal", XmlConvert.ToString( servicePack.ServicePackOrdinal ) );
                                    writer.WriteAttributeString( "uid", XmlConvert.ToString( servicePack.PatchSpecifier.PatchId ) );
                                    writer.WriteAttributeString( "name", servicePack.ServicePackName );
                                    writer.WriteEndElement();
                                }
                                writer.WriteEndElement();
                            }

                            // Missing patches come first, then not-missing and installed ones; all
                            // become Bulletin elements directly under Product, with no grouping
                            // element.
                            SerializeReportablePatches( productResult.MissingPatches, writer );
                            SerializeReportablePatches( productResult.NotMissingAndInstalledPatches, writer );

                            writer.WriteEndElement();
                        }
                        // The first end call closes InstalledProducts and the second closes
                        // Machine.
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    // Closes PatchScan; WriteEndDocument then closes anything still open.
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                // The writer left the position at the end of the written data; rewinding lets the
                // caller read from the first byte.
                stream.Seek( 0, SeekOrigin.Begin );
                return stream;
            }
            catch ( Exception ) {
                // Disposes the stream the caller will never receive, and the bare throw keeps the
                // original stack trace.
                stream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Writes one Bulletin element for a patch. A NoTestsDone patch gets only the optional
        /// rescan attributes and a fixed note; every other patch gets its identity, an InstallState
        /// text, test failure details and an optional ScannedRegistryInfo child.
        /// </summary>
        private static void SerializeReportablePatch( ReportablePatch reportablePatch, XmlWriter writer ) {
            writer.WriteStartElement( "Bulletin" );
            // Rescan attributes are written before the install-state branch, so they appear for
            // every state, including NoTestsDone.
            if ( reportablePatch.IsRescanItem ) {
                writer.WriteAttributeString( "RescanItem", XmlConvert.ToString( true ) );
#pragma warning disable CS0612 // Type or member is obsolete - backwards compatibility
                writer.WriteAttributeString( "DeployID", XmlConvert.ToString( reportablePatch.DeployId ) );
#pragma warning restore CS0612 // Type or member is obsolete - backwards compatibility
            }
            // This branch writes no PatchUid, ID, file or registry data at all.
            if ( InstallState.InstallStateNoTestsDone == reportablePatch.InstallState ) {
                writer.WriteAttributeString( "InstallState", "NoTestsDone" );
                writer.WriteAttributeString( "Note", "There are no security hotfixes available for this product." );
            }
            else {
#pragma warning disable CS0612 // Type or member is obsolete - backwards compatibility
                writer.WriteAttributeString( "PatchUid", XmlConvert.ToString( reportablePatch.PatchSpecifier.PatchId ) );
#pragma warning restore CS0612 // Type or member is obsolete - backwards compatibility
                writer.WriteAttributeString( "ID", reportablePatch.BulletinName );
                writer.WriteAttributeString( "QNumber", reportablePatch.QNumber );
                writer.WriteAttributeString( "PatchName", reportablePatch.PatchName );
                // The enum is cast to uint so the attribute holds its number, not its name.
                writer.WriteAttributeString( "Severity", XmlConvert.ToString( (uint)reportablePatch.SeverityLevel ) );
                if ( reportablePatch.IsCustomPatch ) {
                    writer.WriteAttributeString( "Custom", "1" );
                }
                // Installed writes only the InstallState text, with no Applicable, Script or
                // RegistryKey attribute.
                if ( InstallState.Installed == reportablePatch.InstallState ) {
                    writer.WriteAttributeString( "InstallState", "Installed" );
                }
                else if ( InstallState.NotMissing == reportablePatch.InstallState ) {
                    // When neither file nor registry tests were defined, the state is reported as
                    // "Note" with an explanatory Note instead of "Not Missing".
                    if ( ( CollectiveTestResult.NoTestsDefined == reportablePatch.PatchDetectionTestResults.SummaryFileTestsResult ) &&
                         ( CollectiveTestResult.NoTestsDefined == reportablePatch.PatchDetectionTestResults.SummaryRegistryTestsResult ) ) {
                        writer.WriteAttributeString( "InstallState", "Note" );
                        writer.WriteAttributeString( "Note", "Unable to determine patch status.  No file or registry tests available.  See SKB3215." );
                    }
                    else {
                        writer.WriteAttributeString( "InstallState", "Not Missing" );
                    }
                    // Applicable is "true" only when the file test summary is AllTestsPassed;
                    // NoTestsDefined, NoTestsApplicable and TestFailed all give "false".
                    writer.WriteAttributeString( "Applicable", ( CollectiveTestResult.AllTestsPassed == reportablePatch.PatchDetectionTestResults.SummaryFileTestsResult ) ? "true" : "false" );
                }
                else if ( InstallState.Missing == reportablePatch.InstallState ) {
                    writer.WriteAttributeString( "InstallState", "Missing" );
                    // Script and RegistryKey are independent, so a missing patch can carry both,
                    // one or neither; each falls back to fixed text when its note is null or
                    // empty.
                    if ( PatchScriptStatus.Missing == reportablePatch.PatchDetectionTestResults.ScriptTestResult ) {
                        string scriptFailureReason = string.IsNullOrEmpty( reportablePatch.PatchDetectionTestResults.ScriptTestNote ) ? "Script test result was 'patch missing'." : reportablePatch.PatchDetectionTestResults.ScriptTestNote;
                        writer.WriteAttributeString( "Script", scriptFailureReason );
                    }
                    if ( CollectiveTestResult.TestFailed == reportablePatch.PatchDetectionTestResults.SummaryRegistryTestsResult ) {
                        string registryFailureReason = string.IsNullOrEmpty( reportablePatch.PatchDetectionTestResults.RegistryTestNote ) ? "At least one registry test failed." : reportablePatch.PatchDetectionTestResults.RegistryTestNote;
                        writer.WriteAttributeString( "RegistryKey", registryFailureReason );
                    }
                }
                // Each file test writes the same attribute names, so only the first file test is
                // written, and no attribute name repeats on the same element.
                if ( CollectiveTestResult.TestFailed == reportablePatch.PatchDetectionTestResults.SummaryFileTestsResult ) {
                    // This check sits after the install-state chain, so a failed file summary adds
                    // file attributes to Installed and NotMissing patches too.
                    foreach ( FileTestResult fileTestResult in reportablePatch.PatchDetectionTestResults.FileTestResults ) {
                        writer.WriteAttributeString( "File", fileTestResult.PatchFilePath );
                        writer.WriteAttributeString( "VersionNeeded", fileTestResult.PatchFileVersionNeeded.ToString() );
                        // VersionFound is omitted when no version was found, while VersionNeeded
                        // is written unconditionally.
                        if ( fileTestResult.PatchFileVersionFound != null ) {
                            writer.WriteAttributeString( "VersionFound", fileTestResult.PatchFileVersionFound.ToString() );
                        }
                        // Both enums are written as numbers; for example
                        // FileTestAction.OnlyCheckExistence gives "5" and
                        // PatchFileError.FileNotFound gives "1".
                        writer.WriteAttributeString( "FiletestMode", XmlConvert.ToString( (uint)fileTestResult.FileTestAction ) );
                        writer.WriteAttributeString( "FileDetection", XmlConvert.ToString( (uint)fileTestResult.PatchFileError ) );
                        break;
                    }
                }
                // ScannedRegistryInfo appears when either indicator list has entries; only the
                // first entry of each list is written, and System precedes Calvavex.
                if ( 0 < reportablePatch.CalvavexPatchRegistryIndicator.Count || 0 < reportablePatch.SystemPatchRegistryIndicator.Count ) {
                    writer.WriteStartElement( "ScannedRegistryInfo" );
                    if ( 0 < reportablePatch.SystemPatchRegistryIndicator.Count ) {
                        writer.WriteStartElement( "System" );
                        RegistryIndicator systemRegistryIndicator = reportablePatch.SystemPatchRegistryIndicator[ 0 ];
                        // InstallDate then InstalledBy, each as its own CDATA section and each
                        // skipped when null or empty, so both empty leaves an empty System
                        // element.
                        if ( !string.IsNullOrEmpty( systemRegistryIndicator.InstallDate ) ) {
                            writer.WriteCData( systemRegistryIndicator.InstallDate );
                        }
                        if ( !string.IsNullOrEmpty( systemRegistryIndicator.InstalledBy ) ) {
                            writer.WriteCData( systemRegistryIndicator.InstalledBy );
                        }
                        writer.WriteEndElement();
                    }
                    if ( 0 < reportablePatch.CalvavexPatchRegistryIndicator.Count ) {
                        writer.WriteStartElement( "Calvavex" );
                        writer.WriteStartElement( "Install" );
                        // Unlike System, both values are written with no empty check, so a null or
                        // empty value still yields an empty CDATA section, and their order is the
                        // reverse of System's.
                        RegistryIndicator calvavexRegistryIndicator = reportablePatch.CalvavexPatchRegistryIndicator[ 0 ];
#pragma warning disable CS0612 // Type or member is obsolete
                        writer.WriteCData( calvavexRegistryIndicator.InstalledBy ); // as per spec, the "installedby" is written before the "installdate"
#pragma warning restore CS0612 // Type or member is obsolete
                        writer.WriteCData( calvavexRegistryIndicator.InstallDate );
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
            // Closes Bulletin in every branch, including NoTestsDone.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes each patch in enumeration order into the current element; an empty sequence
        /// writes nothing.
        /// </summary>
        private static void SerializeReportablePatches( IEnumerable<ReportablePatch> reportablePatches, XmlWriter writer ) {
            foreach ( ReportablePatch reportablePatch in reportablePatches ) {
                SerializeReportablePatch( reportablePatch, writer );
            }
        }
    }
}
