/*
 * Records one user's logon or logoff on a given computer, with a timestamp.
 */
using System;
using obvoTix.Shared.Enums;

namespace obvoTix.Shared.Models
{
    public class DtoExamLog
    {
        public Guid ID { get; set; }

        public Guid ExamID { get; set; }

        public string Username { get; set; }

        public string Computer { get; set; }

        /// <summary>
        /// Defaults to Logon, the zero value.
        /// </summary>
        public UserActions UserAction { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
