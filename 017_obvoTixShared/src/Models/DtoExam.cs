/*
 * Carries one exam's settings as plain properties with no logic of its own. Participants and logon
 * accounts are each held in a single string, while allowed URLs form a list.
 */
using System;
using System.Collections.Generic;

namespace obvoTix.Shared.Models
{
    public class DtoExam
    {
        public Guid ID { get; set; }

        public DateTime Created { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Teacher { get; set; }

        public string Substitude { get; set; }

        public string Participants { get; set; }

        public string LogonAccounts { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Null unless assigned.
        /// </summary>
        public List<string> WhitelistUrls { get; set; }

        public string Url { get; set; }

        public bool Enabled { get; set; }
    }
}
