/*
 * Holds one exam's details and switches domain accounts on and off for it. The whitelist is stored
 * in a private string column and exposed as a list that is rebuilt on every read. Because of that,
 * edits to the returned list are lost unless the list is assigned back. Update switches the listed
 * domain accounts according to Enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace obvoTix.Service.Models
{
    public class Exam
    {
        #region Constructors

        public Exam()
        {

        }

        #endregion

        #region Properties

        public Guid ID { get; set; }
        public DateTime Created { get; set; }
        public String Title { get; set; }
        public String Description { get; set; }
        public String Teacher { get; set; }
        public String Substitude { get; set; }
        public String Participants { get; set; }
        public String LogonAccounts { get; set; }
        public String Password { get; set; }
        /// <summary>
        /// Although private, this is mapped to the database by NonPublicColumnAttributeConvention,
        /// which picks up non-public properties marked with this attribute.
        /// </summary>
        [Column]
        private String WhitelistUrlsAsStrings { get; set; }

        /// <summary>
        /// By default Json.NET fills the list returned by the getter. The getter builds a fresh
        /// list each time, so Replace makes Json.NET build its own list and call the setter
        /// instead. Example: ["a.org","b.org"] is stored as "a.org,b.org" and read back as the same
        /// two entries. A null or empty column reads as an empty list.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
        public List<String> WhitelistUrls
        {
            get
            {
                if (!String.IsNullOrEmpty(this.WhitelistUrlsAsStrings))
                {
                    return this.WhitelistUrlsAsStrings.Split(',').ToList();
                }
                else return new List<string>();
            }
            set
            {
                this.WhitelistUrlsAsStrings = String.Join(",", value);
            }
        }
        public String Url { get; set; }

        public Boolean Enabled { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// LogonAccounts and Participants are semicolon-separated account names and must be
        /// non-null. When Enabled is set, logon accounts are enabled and participants are disabled;
        /// otherwise it is the reverse. Names with no matching domain account are skipped.
        /// </summary>
        internal void Update()
        {
            PrincipalContext ctx = new PrincipalContext(ContextType.Domain);
            if (this.Enabled)
            {
                foreach (var item in this.LogonAccounts.Split(';'))
                {
                    UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(ctx, item);
                    if (userPrincipal != null)
                    {
                        userPrincipal.Enabled = true;
                        userPrincipal.Save();
                    }
                }
                foreach (var item in this.Participants.Split(';'))
                {
                    UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(ctx, item);
                    if (userPrincipal != null)
                    {
                        userPrincipal.Enabled = false;
                        userPrincipal.Save();
                    }
                }
            }
            else
            {
                foreach (var item in this.LogonAccounts.Split(';'))
                {
                    UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(ctx, item);
                    if (userPrincipal != null)
                    {
                        userPrincipal.Enabled = false;
                        userPrincipal.Save();
                    }
                }
                foreach (var item in this.Participants.Split(';'))
                {
                    UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(ctx, item);
                    if (userPrincipal != null)
                    {
                        userPrincipal.Enabled = true;
                        userPrincipal.Save();
                    }
                }
            }
        }

        #endregion
    }
}
