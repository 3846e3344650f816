/*
 * Data model for a prioritized task with an ID, title, priority, run counter, last run time,
 * status and a list of DtoMethods entries. ID, Title and Priority carry the Required validation
 * attribute.
 */
using obvoTix.Service.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace obvoTix.Service.Models
{
    public class MLTask
    {
        public MLTask()
        {
            // Methods starts as an empty list, so callers can add entries without a null check.
            this.Methods = new List<DtoMethods>();
        }

        [Required]
        public Guid ID { get; set; }

        [Required]
        public string Title { get; set; }

        [Required]
        public int Priority { get; set; }

        public int RunCount { get; set; }

        public DateTime LastRunTime { get; set; }

        public MLTaskStatus Status { get; set; }

        public List<DtoMethods> Methods { get; set; }
    }
}
