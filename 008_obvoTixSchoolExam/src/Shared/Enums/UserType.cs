/*
 * Distinguishes student users from teacher users.
 */
namespace obvoTix.School.Exam.Shared.Enums
{
    internal enum UserType
    {
        STUDENT,
        TEACHER
    }
}
