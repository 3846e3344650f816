/*
 * Loads a school type from the SharePoint list "Schularten" (ID, upper-cased short name, title and
 * teacher logins) and makes sure its two directory groups, G_Lehrer_ and G_Schueler_ plus the
 * short name, exist. Each constructor reads the list item through a SharePointController that is
 * disposed when its using block ends. If the item was found, the constructor then calls
 * ValidateAndRepair, which creates any missing group through ConnectionController. CreateSchool
 * adds a list item only when none is found and then loads the school by short name. Delete looks
 * up classes whose school-type lookup points at this ID and deletes them on a background task.
 */
using obvoTix.Service.Controllers.Directory;
using obvoTix.Service.Controllers.SharePoint;
using obvoTix.Service.Helper;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration.Claims;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace obvoTix.Service.Models
{
    public class School
    {

        /// <summary>
        /// Nothing is added when SharePointMisc.GetSchool already returns an item. Either way the
        /// result comes from the string constructor, so a lookup that still fails yields an empty
        /// School with ID 0.
        /// </summary>
        public static School CreateSchool(string ShortName,
                                           string Title)
        {
            using (SharePointController SPController = new SharePointController())
            {
                SPWeb SPWebRoot = SPController.Web;

                SPListItem SPSchool = SharePointMisc.GetSchool(SPWebRoot, ShortName);

                if (SPSchool == null)
                    SharePointMisc.AddSchool(SPWebRoot, ShortName, Title);

                return new School(ShortName);
            }
        }

        public School(int SchoolId)
        {
            // An id of 0 gives an empty School whose ShortName and SecurityGroups stay null. The
            // early return also skips ValidateAndRepair, which would otherwise loop over the null
            // SecurityGroups.
            if (SchoolId == default(int))
                return;

            using (SharePointController SPController = new SharePointController())
            {
                SPWeb SPWebRoot = SPController.Web;

                SPList SPListSchools = SPWebRoot.Lists["Schularten"];

                SPListItem SPSchool = null;
                // If GetItemById throws for an id that is not in the list, the exception is caught
                // and the object is left empty instead of failing.
                try
                {
                    SPSchool = SPListSchools.GetItemById(SchoolId);
                }
                catch 
                {
                    return;
                }

                if (SPSchool == null)
                    return;

                this.ID = SPSchool.ID;
                // The short name is upper-cased here, so group names from this constructor are
                // upper case. The string constructor uses the name exactly as it was passed.
                this.ShortName = SPSchool["Kuerzel"].ToString().ToUpper();
                this.Title = SPSchool.Title;
                this.SecurityGroups = new List<string>
                {
                    "G_Lehrer_" + this.ShortName,
                    "G_Schueler_" + this.ShortName
                };
                this.Teachers = new List<string>();

                SPClaimProviderManager SPClaimProviderManager = SPClaimProviderManager.Local;

                // Any exception while reading teachers is swallowed, and Teachers keeps whatever
                // logins were added before the failure.
                try
                {
                    if (SPSchool["Lehrer"] != null)
                    {
                        // The "Lehrer" field text is parsed as a collection of users. Entries
                        // whose User is null are skipped.
                        SPFieldUserValueCollection UserValues = new SPFieldUserValueCollection(SPWebRoot, SPSchool["Lehrer"].ToString());
                        foreach (SPFieldUserValue UserValue in UserValues)
                        {
                            if (UserValue.User != null)
                            {
                                string Teacher = SPClaimProviderManager.DecodeClaim(UserValue.User.LoginName).Value;
                                // The greedy pattern keeps only the text after the last backslash,
                                // so "SCHOOL\abc" becomes "abc". A login with no backslash does
                                // not match and stays unchanged.
                                Teacher = Regex.Replace(Teacher, @".*\\(.*)", "$1");
                                this.Teachers.Add(Teacher);
                            }
                        }
                    }
                }
                catch 
                { }
            }

            this.ValidateAndRepair();
        }

        public School(string ShortName)
        {
            using (SharePointController SPController = new SharePointController())
            {
                SPWeb SPWebRoot = SPController.Web;

                SPListItem SPSchool = SharePointMisc.GetSchool(SPWebRoot, ShortName);

                if (SPSchool == null)
                    return;

                this.ID = SPSchool.ID;
                this.ShortName = ShortName;
                this.Title = SPSchool.Title;
                this.SecurityGroups = new List<string>
                {
                    "G_Lehrer_" + ShortName,
                    "G_Schueler_" + ShortName
                };
                this.Teachers = new List<string>();

                SPClaimProviderManager SPClaimProviderManager = SPClaimProviderManager.Local;

                try
                {
                    // Unlike the id constructor, this one does not check "Lehrer" for null. An
                    // empty field throws inside the try, the exception is caught, and Teachers
                    // stays empty.
                    SPFieldUserValueCollection UserValues = new SPFieldUserValueCollection(SPWebRoot, SPSchool["Lehrer"].ToString());
                    foreach (SPFieldUserValue UserValue in UserValues)
                    {
                        if (UserValue.User != null)
                        {
                            string Teacher = SPClaimProviderManager.DecodeClaim(UserValue.User.LoginName).Value;
                            Teacher = Regex.Replace(Teacher, @".*\\(.*)", "$1");
                            this.Teachers.Add(Teacher);
                        }
                    }
                }
                catch 
                { }
            }
            this.ValidateAndRepair();
        }

        public int ID { get; set; }

        public string ShortName { get; set; }

        public string Title { get; set; }

        public Fileshare Fileshare { get; set; }

        public List<string> SecurityGroups { get; set; }

        public List<string> Teachers { get; set; }

        /// <summary>
        /// A new ConnectionController is created on each call. The group name uses ShortName with
        /// whatever casing the constructor stored.
        /// </summary>
        public void AddTeacherToGroup(string Username)
        {
            ConnectionController ADController = new ConnectionController();

            ADController.AddUserToGroup(Username, "G_Lehrer_" + this.ShortName);
        }

        public void AddStudentToGroup(string Username)
        {
            ConnectionController ADController = new ConnectionController();

            ADController.AddUserToGroup(Username, "G_Schueler_" + this.ShortName);
        }

        /// <summary>
        /// Each group is checked separately and only missing ones are created, with
        /// GroupType.Fileshare and a null second argument. Once both groups exist, further calls
        /// add nothing.
        /// </summary>
        private void ValidateAndRepair()
        {
            ConnectionController ADController = new ConnectionController();

            foreach (string SecurityGroup in this.SecurityGroups)
            {
                if (!ADController.GroupExists(SecurityGroup))
                    ADController.AddGroup(SecurityGroup, null, GroupType.Fileshare);
            }
        }

        public void Delete()
        {
            School DeleteSchool = this;
            List<SchoolClass> DeleteSchoolClasses = new List<SchoolClass>();

            // Delete returns at once while this task runs, and the caller never observes any
            // exception thrown inside it.
            Task.Run(() =>
            {
                using (SharePointController SPController = new SharePointController())
                {
                    SPWeb SPWebRoot = SPController.Web;

                    SPList ListClasses = SPWebRoot.Lists["Klassen"];

                    foreach (SPListItem ClassItem in ListClasses.Items)
                    {
                        // Class items with an empty school-type lookup are skipped. For the rest,
                        // the lookup text is parsed to its id and compared with this school's ID.
                        if (ClassItem[FieldNames.SchoolTypeLookup] != null)
                        {
                            int SchoolId = new SPFieldLookupValue(ClassItem[FieldNames.SchoolTypeLookup].ToString()).LookupId;

                            if (SchoolId == DeleteSchool.ID)
                            {
                                // The class is built from the item's ID, an empty string and
                                // false, and is kept for deletion.
                                SchoolClass SchoolClass = new SchoolClass(ClassItem.ID, String.Empty, false);

                                if (SchoolClass != null)
                                {
                                    DeleteSchoolClasses.Add(SchoolClass);
                                }
                            }
                        }
                    }
                }

                // Matching classes are deleted only after the whole "Klassen" list has been
                // enumerated and the SharePointController's using block has ended.
                foreach (SchoolClass DeleteSchoolClass in DeleteSchoolClasses)
                {
                    DeleteSchoolClass.Delete(true);
                }
            });
        }

    }
}
