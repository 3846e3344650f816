/*
 * Calls the service's REST endpoints synchronously through RestSharp, for students and teachers,
 * school classes, schools, settings, SharePoint field names and a log. Every method builds a
 * RestRequest against the one shared client. Every request declares a JSON content type and sends
 * the default credentials, and any {…} placeholders in the route are filled from the method's
 * arguments. The generic user methods choose their route from the type argument, so callers pass
 * DtoStudent or DtoTeacher. Most methods throw an Exception carrying the response body unless the
 * status is 200 OK; GetSharePointField, GetSharePointFields and WriteLog do not check the status.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using obvoTix.Shared.Enums;
using System.Net;
using obvoTix.Shared.Models;

namespace obvoTix.Shared.Communication
{
    public class ServiceConnector
    {
        /// <summary>
        /// The single client used by every request of this instance; routes given to RestRequest
        /// are relative to its fixed base address.
        /// </summary>
        private RestClient _client;

        public ServiceConnector()
        {
            _client = new RestClient("https://service.example:43000/");
            _client.PreAuthenticate = true;
        }

        /// <summary>
        /// Posts the item as JSON to the collection route and returns the response body
        /// deserialized into T with Json.NET.
        /// </summary>
        public T AddUser<T>(T item)
        {
            string controller = string.Empty;

            // typeof compares exact types, so only DtoStudent maps to Students and only DtoTeacher
            // to Teachers; a subclass of either matches neither branch.
            if (typeof(T) == typeof(DtoStudent))
                controller = "Students";
            else if (typeof(T) == typeof(DtoTeacher))
                controller = "Teachers";

            var request = new RestRequest(controller, Method.POST);
            request.AddHeader("Content-Type", "application/json");
            // Sends the credentials of the account the process runs under; every other method in
            // this class does the same.
            request.UseDefaultCredentials = true;
            request.AddJsonBody(item);
            var response = _client.Execute(request);

            // Only 200 OK counts as success; any other code, 201 Created included, throws with the
            // raw response body as the exception message.
            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception(response.Content);

            return JsonConvert.DeserializeObject<T>(response.Content);

        }

        /// <summary>
        /// Asks the service for a username built from first and last name, both passed as path
        /// segments. For example, DtoStudent with "Ab" and "Cd" requests GetStudentUsername/Ab/Cd.
        /// </summary>
        public string GetUsername<T>(string Firstname, string Lastname)
        {
            string controller = string.Empty;

            if (typeof(T) == typeof(DtoStudent))
                controller = "GetStudentUsername";
            else if (typeof(T) == typeof(DtoTeacher))
                controller = "GetTeacherUsername";

            var request = new RestRequest(controller + "/{Firstname}/{Lastname}", Method.GET);
            request.AddHeader("Content-Type", "application/json");
            request.UseDefaultCredentials = true;
            request.AddUrlSegment("Firstname", Firstname);
            request.AddUrlSegment("Lastname", Lastname);

            var response = _client.Execute(request);
            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception(response.Content);

            // The body arrives as a JSON string literal, so removing every double quote turns the
            // quoted body user1 into the plain text user1; quotes inside the value are removed as
            // well.
            string result = response.Content.Replace("\"", "");

            return result;
        }

        /// <summary>
        /// Reads the whole collection for T; here RestSharp's own deserializer fills response.Data
        /// instead of Json.NET.
        /// </summary>
        public List<T> GetUsers<T>()
        {
            string controller = string.Empty;

            if (typeof(T) == typeof(DtoStudent))
                controller = "Students";
            else if (typeof(T) == typeof(DtoTeacher))
                controller = "Teachers";

            var request = new RestRequest(controller, Method.GET);
            request.AddHeader("Content-Type", "application/json");
            request.UseDefaultCredentials = true;

            var response = _client.Execute<List<T>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception(response.Content);

            return response.Data;

        }

        /// <summary>
        /// Fetches one user by username; for example, GetUser&lt;DtoTeacher&gt;("t1") requests
        /// Teachers/t1.
        /// </summary>
        public T GetUser<T>(string Username)
        {
            string controller = string.Empty;

            if (typeof(T) == typeof(DtoStudent))
                controller = "Students";
            else if (typeof(T) == typeof(DtoTeacher))
                controller = "Teachers";

            var request = new RestRequest(controller + "/{Username}", Method.GET);
            request.AddHeader("Content-Type", "application/json");
            request.UseDefaultCredentials = true;
            request.AddUrlSegment("Username", Username);
            var response = _client.Execute(request);

            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception(response.Content);

            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        /// <summary>
        /// Replaces the user stored under the item's own Username with the item. Returns true on
        /// success and throws otherwise, so it never returns false.
        /// </summary>
        public bool UpdateUser<T>(T item)
        {
            string controller = string.Empty;

            if (typeof(T) == typeof(DtoStudent))
                controller = "Students";
            else if (typeof(T) == typeof(DtoTeacher))
                controller = "Teachers";

            var request = new RestRequest(controller + "/{Username}", Method.PUT);
            request.AddHeader("Content-Type", "application/json");
            request.UseDefaultCredentials = true;

            // The cast through object is needed because an unconstrained type parameter cannot be
            // cast straight to a class. An item that is not a DtoUser throws InvalidCastException
            // here, before any request is sent.
            string username = ((DtoUser)(object)item).Username;
            request.AddUrlSegment("Username", username);
            request.AddJsonBody(item);
            var response = _client.Execute(request);

            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception(response.Content);

            return true;
        }

        /// <summary>
        /// Deletes the user with the given username from the route chosen by T; returns true or
        /// throws.
        /// </summary>
        public bool DeleteUser<T>(string Username)
        {
            string controller = string.Empty;

            if (typeof(T) == typeof(DtoStudent))
                controller = "Students";
            else if (typeof(T) == typeof(DtoTeacher))
                controller = "Teachers";

            var request = new RestRequest(controller + "/{Username}", Method.DELETE);
            request.AddHeader("Content-Type", "application/json");
            request.UseDefaultCredentials = true;
            request.AddUrlSegment("Username", Username);
            var response = _client.Execute(request);

            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception(response.Content);
            else
                return true;

        }

        /// <summary>
        /// The arguments come class first, then school, but the route nests the class under the
        /// school. School "s1" with class "5a" requests Schools/s1/SchoolClasses/5a.
        /// </summary>
        public DtoSchoolClass GetSchoolClass(string SchoolClass , string School)
        {
            //Schools/{School}/SchoolClasses/{SchoolClass}

            var request = new RestRequest("Schools/{School}/SchoolClasses/{SchoolClass}", Method.GET);
            request.AddHeader("Content-Type", "application/json");
            request.UseDefaultCredentials = true;
            request.AddUrlSegment("SchoolClass", SchoolClass);
            request.AddUrlSegment("School", School);

            var response = _client.Execute(request);

            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception(response.Content);

            return JsonConvert.DeserializeObject<DtoSchoolClass>(response.Content);

        }

        /// <summary>
        /// The route is built only from the SchoolClass and School arguments; updatedItem travels
        /// as the JSON body of the PUT.
        /// </summary>
        public bool UpdateSchoolClass(string SchoolClass,string School,DtoSchoolClass updatedItem)
        {
            var request = new RestRequest("Schools/{School}/SchoolClasses/{SchoolClass}", Method.PUT);
            request.AddHeader("Content-Type", "application/json");
            request.UseDefaultCredentials = true;

            request.AddUrlSegment("SchoolClass", SchoolClass);
            request.AddUrlSegment("School", School);

            request.AddJsonBody(updatedItem);
            var response = _client.Execute(request);

            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception(response.Content);

            return true;
        }

        /// <summary>
        /// Same route as GetSchoolClass with DELETE; returns true or throws.
        /// </summary>
        public bool DeleteSchoolClass(string SchoolClass , string School)
        {
            var request = new RestRequest("Schools/{School}/SchoolClasses/{SchoolClass}", Method.DELETE);
            request.AddHeader("Content-Type", "application/json");
            request.UseDefaultCredentials = true;
            request.AddUrlSegment("SchoolClass", SchoolClass);
            request.AddUrlSegment("School", School);
            var response = _client.Execute(request);

            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception(response.Content);
            else
                return true;
        }

        /// <summary>
        /// Deletes a school by name via Schools/{School}; returns true or throws.
        /// </summary>
        public bool DeleteSchool(string School)
        {
            var request = new RestRequest("Schools/{School}", Method.DELETE);
            request.AddHeader("Content-Type", "application/json");
            request.UseDefaultCredentials = true;

            request.AddUrlSegment("School", School);
            var response = _client.Execute(request);

            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception(response.Content);
            else
                return true;
        }




        /// <summary>
        /// Throws with the response body on any status other than 200 OK, and only a null body
        /// yields an empty string.
        /// </summary>
        public string GetSetting(string SettingName)
        {
            // The template's placeholder is named Parameter, so SettingName is bound to
            // {Parameter}.
            var request = new RestRequest("Settings/{Parameter}", Method.GET);
            request.AddHeader("Content-Type", "application/json");
            request.UseDefaultCredentials = true;
            request.AddUrlSegment("Parameter", SettingName);
            var response = _client.Execute(request);

            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception(response.Content);

            if (response.Content != null)
            {
                string result = response.Content.Replace("\"", "");
                return result;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Same body handling as GetSetting, but error bodies are returned as values.
        /// </summary>
        public string GetSharePointField(string Parameter)
        {
            var request = new RestRequest("Settings/SharePointFields/{Parameter}", Method.GET);
            request.AddHeader("Content-Type", "application/json");
            request.UseDefaultCredentials = true;
            request.AddUrlSegment("Parameter", Parameter);
            var response = _client.Execute(request);

            if(response.Content != null)
            {
                string result = response.Content.Replace("\"", "");
                return result;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Reads the map of all SharePoint field names. No status is checked, so the result is
        /// whatever RestSharp deserialized into response.Data, whatever the status.
        /// </summary>
        public Dictionary<string, string> GetSharePointFields()
        {
            var request = new RestRequest("Settings/SharePointFields", Method.GET);
            request.AddHeader("Content-Type", "application/json");
            request.UseDefaultCredentials = true;
            var response = _client.Execute<Dictionary<string,string>>(request);
            Dictionary<string, string> result = response.Data;
            return result;
        }

        /// <summary>
        /// Posts one log entry as a JSON object whose keys are the German column names used below.
        /// </summary>
        public void WriteLog(string Filename, string Title, string Message, LogLevels LogLevel)
        {
            var request = new RestRequest("Logs", Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.UseDefaultCredentials = true;


            Dictionary<string, object> parameters = new Dictionary<string, object>();


            parameters.Add("Datei", Filename);
            // The timestamp is taken on the client, in local time, when the entry is built.
            parameters.Add("Datum", DateTime.Now);
            parameters.Add("Vorgang", Title);
            parameters.Add("Nachricht", Message);
            parameters.Add("Level", LogLevel);


            request.AddJsonBody(parameters);
            // The response is never inspected, so a failed write does not throw on its status and
            // the caller learns nothing of it.
            var respone = _client.Execute(request);
        }
    }
}
