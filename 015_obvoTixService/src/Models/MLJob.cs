/*
 * A titled, time-stamped job with a job type, a model type and an optional item. Tasks starts
 * empty so tasks can be added without a null check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using obvoTix.Service.Helper;

namespace obvoTix.Service.Models
{
    public class MLJob
    {
        public MLJob() { Tasks = new List<MLTask>(); }

        [Required]
        public Guid ID { get; set; }

        [Required]
        public String Title { get; set; }

        [Required]
        public DateTime TimeStamp { get; set; }

        [Required]
        public JobTypes JobType { get; set; }

        [Required]
        public UserType ModelType { get; set; }

        public String Item { get; set; }

        public List<MLTask> Tasks { get; set; }
    }
}
