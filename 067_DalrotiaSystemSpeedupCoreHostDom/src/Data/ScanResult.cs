/*
 * Defines the scan-result entities: a base class with the [Key] ID and rule category fields, and
 * three derived records for junk, registry and privacy findings. Each derived type has its own
 * DbSet in WindowsServiceStorage. DataService keys its ID counters by runtime type, so each
 * derived type gets its own separately seeded sequence.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Data {
    public class ScanResult {
        /// <summary>
        /// Declared once, on the base class. Derived types inherit it, and setPrimaryKey finds it
        /// through GetProperties, which includes inherited public properties.
        /// </summary>
        [Key]
        public decimal ID { get; set; }
        public int Attributes { get; set; }
        public string RuleCategory { get; set; }
        public string RuleSubcategory { get; set; }
    }

    public class JunkScanResult : ScanResult {
        public DateTime AccessedTime { get; set; }
        public DateTime CreatedTime { get; set; }
        public string Filename { get; set; }
        public int Flags { get; set; }
        public DateTime ModifiedTime { get; set; }
        public decimal FileSize { get; set; }
    }

    public class RegistryScanResult : ScanResult {
        public string Item { get; set; }
        public string Key { get; set; }
        public string Path { get; set; }
        public int Reason { get; set; }
        public int Root { get; set; }
        public string Value { get; set; }
    }

    public class PrivacyScanResult : ScanResult {
        // File handler
        public DateTime AccessedTime { get; set; }
        public DateTime CreatedTime { get; set; }
        public string Filename { get; set; }
        public int Flags { get; set; }
        public DateTime ModifiedTime { get; set; }
        public decimal FileSize { get; set; }
        
        // Registry handler
        public string Item { get; set; }
        public string Key { get; set; }
        public string Path { get; set; }
        public int Reason { get; set; }
        public int Root { get; set; }
        public string Value { get; set; }

        // Db handler
        public string Database { get; set; }
        public int Format { get; set; }
        public string Query { get; set; }
    }
}
