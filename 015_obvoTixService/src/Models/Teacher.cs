/*
 * Models a teacher account, adding initials to the shared User data. The username constructor
 * fetches a Teacher through ConnectionController and copies each public property onto this
 * instance by reflection. Before each copy, it records the loaded school values in the inherited
 * _OldSchool and _OldSchoolLong fields.
 */
using obvoTix.Service.Controllers.Directory;
using obvoTix.Shared.Enums;

namespace obvoTix.Service.Models
{
    /// <summary>
    /// Teacher of obvoTix®Windows
    /// </summary>
    public class Teacher : User
    {
        private string _Initials;

        /// <summary>
        /// Initalize Teacher
        /// </summary>
        public Teacher() : base(Helper.UserType.Teacher)
        {
        }

        /// <summary>
        /// Initalize Teacher with given username
        /// </summary>
        /// <param name="Username">Username of Teacher</param>
        public Teacher(string Username)
            : base(Helper.UserType.Teacher, Username)
        {
            Teacher Result = new ConnectionController().GetUserInformation<Teacher>(Username);
            // When no teacher is found, the constructor stops and keeps only what the base
            // constructor set.
            if (Result == null) return;
            // OldValue
            foreach (var Property in this.GetType().GetProperties())
            {
                if (Property.Name == "School") _OldSchool = (string)Property.GetValue(Result);
                if (Property.Name == "SchoolLong") _OldSchoolLong = (string)Property.GetValue(Result);

                Property.SetValue(this, Property.GetValue(Result));
            }

            foreach (var Property in this.GetType().BaseType.GetProperties())
            {
                Property.SetValue(this, Property.GetValue(Result));
            }
        }

        /// <summary>
        /// Initials of the teacher
        /// </summary>
        public string Initials { get { return _Initials; } set { _Initials = value; } }
    }
}
