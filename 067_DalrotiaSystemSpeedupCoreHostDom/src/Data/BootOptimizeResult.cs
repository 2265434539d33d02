/*
 * Holds one startup-item optimization record. WindowsServiceStorage maps it through its
 * BootOptimizeResult set, and DataService persists it. The numeric codes (Advice, Flags, RegRoot,
 * Type, Tag and others) are stored as plain integers, and the strings are stored as given, with no
 * conversion or checking here.
 */
using Microsoft.Practices.Unity;
using System;
using System.Data.Entity;
using System.Data.SQLite;
using Dalrotia.SystemSpeedup.Infrastructure.Domain;
using System.Data.Entity.Core.EntityClient;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System.Data.Entity.Core.Objects;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Data;
using System.ComponentModel.DataAnnotations;

namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Data {
    /// <summary>
    /// Startup-item optimization result. All properties are public.
    /// </summary>
    public class BootOptimizeResult  {
        /// <summary>
        /// This is the single [Key] property. When DataService marks a new instance as Added, it
        /// assigns ID from its per-type counter, for example 42 when the table maximum is 41.
        /// </summary>
        [Key]
        public decimal ID { get; set; }
        public int Advice { get; set; }
        public string Description { get; set; }
        public int Flags { get; set; }
        public string Location { get; set; }
        public string Publisher { get; set; }
        public int RegAttributes { get; set; }
        public string RegItem { get; set; }
        public string RegKey { get; set; }
        public string RegPath { get; set; }
        public int RegRoot { get; set; }
        public string RegValue { get; set; }
        public int Tag { get; set; }
        public string Title { get; set; }
        public int Type { get; set; }
        public string GroupTitle { get; set; }
        public int GroupId { get; set; }
    }
}
