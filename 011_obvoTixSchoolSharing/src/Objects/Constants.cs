namespace obvoTix.School.Sharing.Objects
{
    class Constants
    {
        internal static string SchoolConsoleUrl = obvoTix.School.Sharing.Configuration.WebServicesConfiguration.CommonService.GetSchoolUrl();

        internal static string Title = "Title";
        internal static string Student = "Schueler";
        internal static string Teacher = "Lehrer";
        internal static string NetworkShare = "Netzlaufwerk";

    }
}
