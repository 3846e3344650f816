/*
 * Models a student account and fills it from directory data, keeping the previously loaded class,
 * school and year beside the current values. The username constructor fetches a Student through
 * ConnectionController and copies each public property onto this instance by reflection, recording
 * the old values as it goes. Two private helpers work on the SharePoint student list. One counts
 * the students whose class lookup matches a class name. The other moves the students of a target
 * class into a temporary class, creating that class first when it does not exist yet.
 */
using obvoTix.Service.Controllers.Directory;
using obvoTix.Service.Controllers.SharePoint;
using obvoTix.Service.Helper;
using obvoTix.Service.Interfaces;
using obvoTix.Shared.Enums;
using System;
using System.Collections.Generic;
namespace obvoTix.Service.Models
{
    public class Student : User, IStudent
    {
        private string _SchoolClass;
        /// <summary>
        /// Each SchoolClass assignment stores the value it replaces here, so this holds the class
        /// from before the latest assignment.
        /// </summary>
        internal string _OldSchoolClass;
        private string _SchoolYear;
        internal string _OldSchoolYear;
        private bool _IsInternetLocked;

        public Student()
            : base(Helper.UserType.Student)
        {
        }

        public Student(string Username)
            : base(Helper.UserType.Student, Username)
        {
            // When the lookup finds nothing, the constructor returns early and keeps only what the
            // base constructor set.
            Student Result = new ConnectionController().GetUserInformation<Student>(Username);
            if (Result == null) return;

            // OldValue
            foreach (var Property in this.GetType().GetProperties())
            {
                if (Property.Name == "SchoolClass") _OldSchoolClass = (string)Property.GetValue(Result);
                // _OldSchool and _OldSchoolLong are fields inherited from User; they take the
                // loaded values before SetValue copies them onto this instance.
                if (Property.Name == "School") _OldSchool = (string)Property.GetValue(Result);
                if (Property.Name == "SchoolLong") _OldSchoolLong = (string)Property.GetValue(Result);
                if (Property.Name == "SchoolYear") _OldSchoolYear = (string)Property.GetValue(Result);

                Property.SetValue(this, Property.GetValue(Result));
                // SetValue on SchoolClass has just run the setter, which overwrote _OldSchoolClass
                // with the prior _SchoolClass. The loaded class is therefore stored again here;
                // without this line the old class would not hold the loaded value.
                if (Property.Name == "SchoolClass") _OldSchoolClass = (string)Property.GetValue(Result);
            }

            // Copies the public properties of the User base type from Result onto this instance as
            // well.
            foreach (var Property in this.GetType().BaseType.GetProperties())
            {
                Property.SetValue(this, Property.GetValue(Result));
            }
        }

        public string SchoolClass { get { return _SchoolClass; } set { _OldSchoolClass = _SchoolClass; _SchoolClass = value; } }
        public string SchoolYear { get { return _SchoolYear; } set { _SchoolYear = value; } }
        public bool IsInternetLocked { get { return _IsInternetLocked; } set { _IsInternetLocked = value; } }
        public List<string> InternetLockInfo { get; set; }

        /// <summary>
        /// Counts the student items whose class lookup text equals tempClassName, ignoring case;
        /// for example "Temp5A" matches an item showing "temp5a". tempClassName must not be null,
        /// since ToLower is called on it for each item.
        /// </summary>
        private int GetTempClassStudentCount(string tempClassName)
        {
            int count = 0;
            using (var Spc = new SharePointController())
            {
                foreach (Microsoft.SharePoint.SPListItem Item in Spc.GetStudents())
                {
                    // Student items without a KlassenLookup value are skipped.
                    if (Item["KlassenLookup"] == null) continue;
                    var SchoolClass = new Microsoft.SharePoint.SPFieldLookupValue(Item["KlassenLookup"].ToString());
                    if (SchoolClass.LookupValue != null && SchoolClass.LookupValue.ToLower() == tempClassName.ToLower())
                        count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Moves each student whose class lookup ID equals targetClassId into the class titled
        /// tempClassName. When no such class exists, it is added under targetSchoolId with
        /// originalNetworkDrive and empty firewall fields. Because the search runs again for each
        /// moved student, the first student creates the class and the later students find it.
        /// </summary>
        private void SetTempClassToStudents(string tempClassName, string originalNetworkDrive, int targetClassId, int targetSchoolId)
        {
            using (var Spc = new SharePointController())
            {
                var Classes = Spc.Web.Lists["Klassen"];

                foreach (Microsoft.SharePoint.SPListItem Item in Spc.GetStudents())
                {
                    if (Item["KlassenLookup"] == null) continue;
                    var SchoolClass = new Microsoft.SharePoint.SPFieldLookupValue(Item["KlassenLookup"].ToString());
                    // The username is read with ToString in the log calls below, so items without
                    // one are skipped.
                    if (SchoolClass.LookupId == targetClassId && Item["Benutzername"] != null)
                    {
                        LogService.WriteLog("Versetzen", "VERSETZEN", "Versetze Schüler " + Item["Benutzername"].ToString() + " von Zielklasse " + SchoolClass.LookupValue + " in die temporäre Klasse " + tempClassName + "...", LogLevels.Informational, LogTypes.Filesystem);
                        try
                        {
                            using (new EventFiring())
                            {
                                Microsoft.SharePoint.SPListItem tempClass = null;
                                // If several classes share the title, the last one in the list is
                                // used.
                                foreach (Microsoft.SharePoint.SPListItem existingTempClass in Classes.Items)
                                    if (existingTempClass.Title.ToLower() == tempClassName.ToLower())
                                        tempClass = existingTempClass;

                                if (tempClass == null)
                                {
                                    tempClass = Classes.Items.Add();
                                    tempClass["Title"] = tempClassName;
                                    tempClass["SchulartenLookup"] = targetSchoolId;
                                    tempClass["FirewallKategorie"] = "";
                                    tempClass["FirewallPriorities"] = "";
                                    tempClass["RechteLaufwerk"] = "Schüler Vollzugriff";
                                    tempClass["Netzlaufwerk"] = originalNetworkDrive;
                                    tempClass.Update();
                                }
                                // Update User
                                var NewClass = new Microsoft.SharePoint.SPFieldLookupValue(tempClass.ID, tempClass.Title);
                                Item["KlassenLookup"] = NewClass;
                                Item.Update();
                            }
                        }
                        catch (Exception x)
                        {
                            LogService.WriteError(x);
                            LogService.WriteLog("Versetzen", "VERSETZEN", Item["Benutzername"].ToString() + " konnte nicht in die temporäre Klasse " + tempClassName + " verschoben werden!" + x.Message, LogLevels.Error, LogTypes.Filesystem);
                        }
                    }
                }
            }
        }
    }
}
