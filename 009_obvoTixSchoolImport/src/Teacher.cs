/*
 * Field bag for one imported teacher: like the student record, with initials in place of a class.
 */
namespace obvoTix.School.Import
{
    public class Teacher
    {
        public string Firstname;
        public string Lastname;
        public string Initials;
        public string Username;
        public string UserID;
        public string Password;
        public string Email;
        public string SchoolType;
        public bool PasswordChange;
    }
}
