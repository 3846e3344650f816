using System;
using System.ComponentModel;
using obvoTix.School.Exam.Configuration;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.School.Exam.Communication;
using obvoTix.Shared.Classes;

namespace obvoTix.School.Exam.Shared
{
    /// <summary>
    /// Represents an exam.
    /// </summary>
    public class SchoolExam
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SchoolExam" /> class.
        /// </summary>
        public SchoolExam()
        {
        }

        /// <summary>
        /// Gets or sets the title of the exam.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

        public string Description { get; set; }
        public DateTime Date { get; set; }
        public Participant Teacher { get; set; }
        public Participant SubstituteTeacher { get; set; }
        public ParticipantCollection Participants { get; set; }
        public string Password { get; set; }
        public string WhitelistUrls { get; set; }
        public bool Draft { get; set; }
    }
}
