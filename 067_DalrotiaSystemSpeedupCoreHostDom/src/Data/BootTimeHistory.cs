/*
 * Stores one boot-time value with its date as a row of WindowsServiceStorage's BootHisotryItem
 * set.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel.DataAnnotations;

namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Data {
    public class BootTimeHistory {
        [Key]
        public decimal ID { get; set; }
        public DateTime Date { get; set; }
        public decimal BootTime { get; set; }
    }
}
