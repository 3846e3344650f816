using System;

using obvoTix.Shared.Enums;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Web;
using RestSharp;

namespace obvoTix.School.SPRibbon.Communication
{
    public class DirectoryService
    {
        
        /// <summary>
        /// Sendet eine Logmeldung an den Log-Webservice.
        /// </summary>
        /// <param name="ProcessTitle">Name der Logdatei.</param>
        /// <param name="Title">Titel der Logmeldung.</param>
        /// <param name="Message">Information, welche in die Logdatei geschrieben werden soll.</param>
        /// <param name="LogLevel">Level der Logmeldung</param>
        /// <param name="LogType">Art des Logs</param>
        public static void WriteLog(string ProcessTitle, string Title, string Message, LogLevels LogLevel, LogTypes LogType)
        {
            // ProcessTitle becomes the log file name, so calls that share it write to one file.
            LoggingObject logger = new LoggingObject() { Title = Title, Filename = ProcessTitle, Message = Message, LogLevel = LogLevel, LogType = LogType };

            // Elevated so that UseDefaultCredentials sends the application pool identity to the
            // log service.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                var webService = new RestClient("https://logserver.example:43123/Services/Core.svc");
                var request = new RestRequest("Logs", Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.UseDefaultCredentials = true;
                request.AddJsonBody(logger);

                // The response is not checked, so a failed log write goes unnoticed by the caller.
                webService.Execute(request);

            });

        }

        

    }
}
