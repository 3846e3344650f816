/*
 * Pairs list URL parts, which repeat the /schulkonsole/Lists paths of SPFieldNames, with list
 * display names. The display names use umlauts (Schüler, Räume), while the URLs and SPFieldNames
 * spell them Schueler and Raeume.
 */
using Microsoft.SharePoint;

namespace obvoTix.Shared.Enums
{
    public class SPSchoolUrlEnums
    {
        public static string ClassListUrlPart => "/schulkonsole/Lists/Klassen";

        public static string SchoolTypeListUrlPart => "/schulkonsole/Lists/Schularten";

        public static string StudentListUrlPart => "/schulkonsole/Lists/Schueler";

        public static string TeacherListUrlPart => "/schulkonsole/Lists/Lehrer";

        public static string ComputerListName => "Computer";

        public static string StudentListName => "Schüler";

        public static string TeacherListName => "Lehrer";

        public static string PrintersListName => "Drucker";

        public static string DomainsListName => "Domanen";

        public static string RaumeListName => "Räume";
    }
}
