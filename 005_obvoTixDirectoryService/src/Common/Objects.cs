/*
 * Groups plain data types shared by the service. Session adds a user's details to a
 * ComputerStatus, so building one also performs the base computer lookup and ping. Its data
 * members serialize alongside the inherited ones, including BlockStatus, which makes a remote call
 * when read on an online computer. User carries the same user fields without data contract
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace obvoTix.DirectoryService.Common
{
    public class Objects
    {
        public class User
        {
            public int ID { get; set; }
            public string Firstname { get; set; }
            public string Lastname { get; set; }
            public int ClassId { get; set; }
            public int SchoolId { get; set; }
            public string Username { get; set; }
            public string NetworkDrive { get; set; }
            public bool IsTeacher { get; set; }
            public bool IsStudent { get; set; }
            public bool IsExam { get; set; }
            public string SchoolYear { get; set; }
            public List<string> SecurityGroups { get; set; }
        }

        [DataContract()]
        public class Session : ComputerStatus
        {
            /// <summary>
            /// Runs the base constructor first, which already sets Name and Online, then pings
            /// again with its own 1000 ms timeout. An unreachable host can therefore hold the
            /// caller for two timeouts, and the second result is the one kept.
            /// </summary>
            public Session(string computerName)
                : base(computerName)
            {
                this.Name = computerName;
                
                try
                {
                    var pingSender = new System.Net.NetworkInformation.Ping();
                    var reply = pingSender.Send(Name, 1000);
                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                    {
                        this.Online = true;
                    }
                    else
                        this.Online = false;
                }
                catch (Exception e)
                {
                    this.Online = false;
                }
            }
			#region Dataproperties

			/// <summary>
			/// Kept apart from the inherited ID, which is the computer's record ID.
			/// </summary>
			[DataMember()]
            public int UserID { get; set; }

            [DataMember()]
            public string Firstname { get; set; }

            [DataMember()]
            public string Lastname { get; set; }

            [DataMember()]
            public int ClassId { get; set; }

            [DataMember()]
            public int SchoolId { get; set; }

            [DataMember()]
            public string Username { get; set; }

            [DataMember()]
            public string NetworkDrive { get; set; }

            [DataMember()]
            public bool IsTeacher { get; set; }

            [DataMember()]
            public bool IsStudent { get; set; }

            [DataMember()]
            public bool IsExam { get; set; }

            [DataMember()]
            public string SchoolYear { get; set; }

            [DataMember()]
            public List<string> SecurityGroups { get; set; } 
			#endregion
        }

        /// <summary>
        /// Pairs a school year label with its classes.
        /// </summary>
        public class SchoolYear
        {
            public string SchoolClassYear { get; set; }
            public List<SchoolClass> SchoolClassCollection { get; set; }
        }

        public class SystemStatus
        {
            public string System { get; set; }
            public bool IsOnline { get; set; }
        }

    }
}
