namespace obvoTix.Shared.Enums
{
    public enum userType
    {
        /// <summary>
        /// Separate from UserType. Here the fourth member is Invalid with value 3.
        /// </summary>
        Student,
        Teacher,
        Exam,
        Invalid,
        student,
        teacher,
        exam,
        studentWork,
        // 008's name for its exam accounts.
        Researcher = exam
    }
}
