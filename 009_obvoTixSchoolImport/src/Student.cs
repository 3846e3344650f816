/*
 * Field bag for one imported student: name, login data, email, school type, class and a
 * password-change flag.
 */
namespace obvoTix.School.Import
{
    public class Student
    {
        public string Firstname;
        public string Lastname;
        public string Username;
        public string UserID;
        public string Password;
        public string Email;
        public string SchoolType;
        public string SchoolClass;
        public bool PasswordChange;
    }
}
