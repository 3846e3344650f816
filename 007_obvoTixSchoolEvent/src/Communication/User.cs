#region Imports
using System.Collections.Generic;
#endregion

namespace obvoTix.School.Event.Communication
{
    /// <summary>
    /// A user record passed between services; the IsTeacher, IsStudent and IsExam flags are
    /// independent, so none, or several, may be set together.
    /// </summary>
    public class User
    {
        public int ID { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public int ClassId { get; set; }
        public int SchoolId { get; set; }
        public string Username { get; set; }
        public string NetworkDrive { get; set; }
        public bool IsTeacher { get; set; }
        public bool IsStudent { get; set; }
        public bool IsExam { get; set; }
        public string SchoolYear { get; set; }
        /// <summary>
        /// Null unless set; callers must check for null before enumerating.
        /// </summary>
        public List<string> SecurityGroups { get; set; }
    }
}
