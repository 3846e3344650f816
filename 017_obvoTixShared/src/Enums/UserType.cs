/*
 * Five user kinds, numbered zero to four in declaration order.
 */
namespace obvoTix.Shared.Enums
{
    public enum UserType
    {
        Student,
        Teacher,
        Exam,
        System,
        SchoolClass
    }
}
