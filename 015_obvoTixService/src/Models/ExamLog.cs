/*
 * Records one user action during an exam: the exam by ID, the user, the computer, the action and
 * its time.
 */
using UserActions = obvoTix.Shared.Enums.UserActions;
using System;
using obvoTix.Service.Helper;

namespace obvoTix.Service.Models
{
    public class ExamLog
    {
        public Guid ID { get; set; }
        public Guid ExamID { get; set; }
        public String Username { get; set; }
        public String Computer { get; set; }
        public UserActions UserAction { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
