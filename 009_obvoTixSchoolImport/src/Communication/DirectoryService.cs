namespace obvoTix.School.Import.Communication
{
    using System.Text.RegularExpressions;
    using Microsoft.SharePoint;
    using RestSharp;

    public class DirectoryService
    {
        public static void WriteLog(string ProcessTitle, string Title, string Message, LogLevels LogLevel, LogTypes LogType)
        {
            LoggingObject logger = new LoggingObject();
            logger.Title = Title;
            logger.Filename = ProcessTitle;
            logger.Message = Message;
            logger.LogLevel = LogLevel;
            logger.LogType = LogType;

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                var client = new RestClient("https://intranet.example:43123/Services/Core.svc");
                RestRequest request = new RestRequest("Logs", Method.POST);

                request.AddHeader("Content-Type", "application/json");
                request.UseDefaultCredentials = true;
                request.AddJsonBody(logger);

                IRestResponse response = client.Execute(request);
                string content = response.Content;
            });
        }

        internal static string RemoveSpecialCharacters(string OldString)
        {
            OldString = OldString.Replace("ä", "ae");
            OldString = OldString.Replace("ö", "oe");
            OldString = OldString.Replace("ü", "ue");

            OldString = OldString.Replace("ß", "ss");

            OldString = OldString.Replace("Ä", "Ae");
            OldString = OldString.Replace("Ö", "Oe");
            OldString = OldString.Replace("Ü", "Ue");

//this one removes all other chars: 
            string NewString = Regex.Replace(OldString, "[^0-9a-zA-Z]+", string.Empty);
            return NewString;
        }
    }
}
