/*
 * Maps school list kinds to server-relative list URLs of the form /schulkonsole/Lists/<name>.
 * These repeat the URL values in SPFieldNames and SPSchoolUrlEnums, and Printer alone holds a GUID
 * string instead.
 */
namespace obvoTix.Shared.Enums
{
    public static class SPSchoolListItemId
    {
        public static string Class => "/schulkonsole/Lists/Klassen";

        public static string ClassRoom => "/schulkonsole/Lists/Raeume";

        public static string Computer => "/schulkonsole/Lists/Computer";

        public static string Printer => "1845609D-DBE1-42F5-BBBE-5A129F438079";

        public static string Project => "/schulkonsole/Lists/Projekte";

        public static string SchoolTypes => "/schulkonsole/Lists/Schularten";

        public static string Student => "/schulkonsole/Lists/Schueler";

        public static string Teacher => "/schulkonsole/Lists/Lehrer";
    }
}
