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
    /// Startup-item optimization result. Only ID is public; every other property is private.
    /// </summary>
    public class BootOptimizeResult  {
        [Key]
        public decimal ID { get; set; }
        private int Advice { get; set; }
        private string Description { get; set; }
        private int Flags { get; set; }
        private string Location { get; set; }
        private string Publisher { get; set; }
        private int RegAttributes { get; set; }
        private string RegItem { get; set; }
        private string RegKey { get; set; }
        private string RegPath { get; set; }
        private int RegRoot { get; set; }
        private string RegValue { get; set; }
        private int Tag { get; set; }
        private string Title { get; set; }
        private int Type { get; set; }
        private string GroupTitle { get; set; }
        private int GroupId { get; set; }
    }
}
