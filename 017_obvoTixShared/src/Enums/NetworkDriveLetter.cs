/*
 * Supplies Windows drive letters for student and teacher network shares and My Sites as read-only
 * strings. Students and teachers share H:, T: and K:, and only teachers get S: for student files.
 */
namespace obvoTix.Shared.Enums
{
    /// <summary>
    /// Laufwerksbuchstaben für Netzwerkfreigaben
    /// </summary>
    public static class NetworkDriveLetter
    {
        public static string StudentFileShareDocuments => "H:";

        public static string StudentFileShareExchange => "T:";

        public static string StudentFileSharePrograms => "K:";

        public static string StudentMySite => "M";

        public static string TeacherFileShareDocuments => "H:";

        public static string TeacherFileShareExchange => "T:";

        public static string TeacherFileSharePrograms => "K:";

        public static string TeacherFileShareStudents => "S:";

        public static string TeacherMySite => "M:";
    }
}
