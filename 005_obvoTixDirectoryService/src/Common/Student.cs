/*
 * Fetches the student list as JSON over HTTPS using Windows credentials and keeps it cached for
 * five minutes. StudentRepository's constructor asks CacheManager for the list under
 * StudentsCacheKey with LoadFromSharePoint as the loader. The loader changes process-wide
 * ServicePointManager settings, performs one GET, deserializes the body into DtoStudent objects
 * and copies selected fields into Student objects.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using Microsoft.SharePoint;
using Newtonsoft.Json;
using obvoTix.Shared.Models;

namespace obvoTix.DirectoryService.Common
{
    public class Student
    {
        public int ID { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        /// <summary>
        /// ClassId and SchoolId are not filled by the loader below, so they stay 0.
        /// </summary>
        public int ClassId { get; set; }
        public int SchoolId { get; set; }
        public string Username { get; set; }
        public string NetworkDrive { get; set; }
        public string SchoolYear { get; set; }
    }

    public class StudentRepository
    {
        public static string StudentsCacheKey = "obvoTixStudentsCacheKey";

        private List<Student> _cacheStudents;

        public List<Student> CacheStudents
        {
            get { return _cacheStudents; }
        }

        public StudentRepository()
        {
            // Expiry is five minutes after construction in UTC, so this HTTP call repeats far more
            // often than the one-day settings and teacher loads.
            _cacheStudents = CacheManager<List<Student>>.Get
                (
                    StudentsCacheKey,
                    LoadFromSharePoint,
                    DateTime.UtcNow.AddMinutes(5)
                );
        }

        private static List<Student> LoadFromSharePoint()
        {
            Log.WriteInformation("Loading students to cache... (Cache expires in 5 minutes)");

            List<Student> students = new List<Student>();

            List<DtoStudent> dtoStudents = new List<DtoStudent>();

            // These three assignments are process-wide and are reapplied on every reload: TLS 1.2
            // becomes the only protocol, revocation lists are not checked, and no Expect:
            // 100-continue header is sent.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.CheckCertificateRevocationList = false;
            ServicePointManager.Expect100Continue = false;

            // Adds the global handler again on every reload.
            Classes.CustomCertificateValidationCallback.Install();

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://sp01:43000/Students");
            request.ContentType = "application/json";
            request.Method = "GET";
            request.KeepAlive = false;

            // This request-level callback runs for this request alongside the global one, and both
            // apply the same check.
            request.ServerCertificateValidationCallback += Classes.CustomCertificateValidationCallback.CheckValidationResult;
            request.PreAuthenticate = true;
            // Sends the Windows credentials of the current process identity.
            request.UseDefaultCredentials = true;

            // GetResponse throws WebException on an error status, so the empty-body check below
            // only covers a successful reply with no content.
            WebResponse response = request.GetResponse();

            string content = string.Empty;

            using (var sr = new System.IO.StreamReader(response.GetResponseStream()))
            {
                content = sr.ReadToEnd();
            }

            // The response headers are serialized into the message to help diagnose an empty
            // reply.
            if (string.IsNullOrEmpty(content))
                throw new Exception("Schüler konnten nicht abgerufen werden! " + JsonConvert.SerializeObject(response.Headers));

            // A body of the JSON literal null deserializes to null, and the loop below then throws
            // outside the per-item catch.
            dtoStudents = JsonConvert.DeserializeObject<List<DtoStudent>>(content);

            foreach (var dtoStudent in dtoStudents)
            {
                // A null element in the JSON array raises NullReferenceException here; it is
                // logged as a warning and that entry is skipped.
                try
                {
                    Student student = new Student();
                    student.ID = dtoStudent.ID;
                    student.Username = dtoStudent.Username;
                    student.Firstname = dtoStudent.Firstname;
                    student.Lastname = dtoStudent.Lastname;
                    // The DTO's MySite value is stored as NetworkDrive.
                    student.NetworkDrive = dtoStudent.MySite;
                    student.SchoolYear = dtoStudent.SchoolYear;
                    students.Add(student);
                }
                catch (Exception ex)
                {
                    Log.WriteWarning(ex.Message);
                }
            }

            return students;
        }
    }
}
