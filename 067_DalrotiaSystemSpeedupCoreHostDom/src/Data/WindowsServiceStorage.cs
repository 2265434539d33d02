/*
 * Defines the SQLite-backed Entity Framework context, with one DbSet for each entity type this
 * module stores. DataService.Reload relies on this, because it locates a set by its element type
 * through reflection.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Domain;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using System.ComponentModel.DataAnnotations;

namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Data {
	internal class WindowsServiceStorage : SqliteDbContext, IObjectContextAdapter {
		public DbSet<JunkScanResult> JunkScanResult { get; set; }
        public DbSet<RegistryScanResult> RegistryScanResult { get; set; }
        public DbSet<PrivacyScanResult> PrivacyScanResult { get; set; }
        public DbSet<BootOptimizeResult> BootOptimizeResult { get; set; }
        public DbSet<BootTimeHistory> BootHisotryItem { get; set; }

        /// <summary>
        /// Module passes the database file path here when it registers the single instance.
        /// </summary>
        public WindowsServiceStorage(string fileName)
            : base(fileName) {
        }
    }
}
