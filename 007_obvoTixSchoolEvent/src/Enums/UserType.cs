/*
 * Tells student and teacher accounts apart for the school event code.
 */
namespace obvoTix.School.Event.Enums
{
    internal enum UserType
    {
        STUDENT,
        TEACHER
    }
}
