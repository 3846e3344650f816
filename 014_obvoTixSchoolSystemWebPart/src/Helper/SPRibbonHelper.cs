namespace obvoTix.School.SystemWebPart.Helper
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using obvoTix.ServiceReferences.CommonService;
    using obvoTix.Shared.Enums;
    using obvoTix.Shared.Classes;
    using obvoTix.School.SystemWebPart.Configuration;
    using obvoTix.ServiceReferences.UserDirectoryService;
    using System.Web;

    /// <summary>
    /// Holds one instance field for service access and two static fields. Both static fields are
    /// set by remote service calls during type initialization, so a failure in those calls surfaces
    /// as a TypeInitializationException the first time the type is touched.
    /// </summary>
    public class SPRibbonHelper
    {   
        /// <summary>
        /// Used by getSchoolTypeByID and by the two lock overloads that have no out message, so
        /// that they fetch the school URL again on every call instead of reading the cached static
        /// field below.
        /// </summary>
        CommonServiceClient CommonService = WebServicesConfiguration.CommonService;
        // getting user domain
        public static readonly string obvoTixSchoolDomain = WebServicesConfiguration.CommonService.GetDomain() + @"\";
        public static string obvoTixSchoolUrl = obvoTix.School.SystemWebPart.Configuration.WebServicesConfiguration.CommonService.GetSchoolUrl();
        
        #region "Public Methods"

        /// <summary>
        /// Moving students to another class site.
        /// This method will copy all selected student attributes to target class and remove them from source class.
        /// </summary>
        /// <param name="studentIDs">List of student ID's</param>
        /// <param name="targetClassID">Target class ID</param>
        /// <param name="message">Output message</param>
        /// <returns>True if moved successfully.</returns>
        public bool AddStudentsToClassSite(List<int> studentIDs, int sourceClassID, int targetClassID, out string message)
        {
            // Starts empty so that each early return below can overwrite it, and the caller never
            // gets an unassigned out value.
            message = string.Empty;

            // The target class is resolved before the ID list is checked, so a missing target
            // class is reported even when no students were passed. GetClassByID yields null when
            // no class item has that ID.
            SPListItem targetClassItem = GetClassByID(targetClassID);
            if (targetClassItem == null)
            {
                message = "Zielklasse wurde nicht gefunden";
                return false;
            }
            // A null or empty ID list stops here with false and nothing is changed.
            if (studentIDs == null || studentIDs.Count == 0)
            {
                message = "Keine Schüler zur Versetzung angegeben";
                return false;
            }

            // GetAllStudents loads every item of the student list, and this filter keeps the items
            // whose ID is in studentIDs. IDs with no matching item are dropped without a message,
            // so the total counts only the items that were found. For example, IDs {3, 7, 99} with
            // no item 99 give a total of 2.
            List<SPListItem> studentItemList = GetAllStudents().Where(st => studentIDs.Contains(st.ID)).ToList();

            // Not checked for null. Its network-drive URL and school type are read inside the
            // loop, so an unknown sourceClassID makes every student's step throw, and each of
            // those students is reported as failed.
            SPListItem OldClassItem = GetClassByID(sourceClassID); 
            // At the end, studentsAdded is compared with this total. A student counts only if its
            // whole step ran without an exception.
            int totalStudentCount = studentItemList.Count;
            int studentsAdded = 0;
            // Receives one line per failed student, which is appended to the final message.
            StringBuilder sb = new StringBuilder();

            // Each student has its own try block, so a failure does not stop the remaining
            // students. Steps that finished before an exception, such as the item save, stay in
            // effect for that student.
            foreach (SPListItem student in studentItemList)
            {
                try
                {
                    // The item is saved through the student's own web and site, which
                    // GetAllStudents left open. Unsafe updates are switched on here and switched
                    // back off once the elevated block has finished.
                    student.Web.AllowUnsafeUpdates = true;
                    student.Web.Site.AllowUnsafeUpdates = true;

                    // collecting field values of student
                    foreach (SPField userItemField in student.Fields)
                    {
                        // Only fields that do not come from the base content type are handled.
                        // Each such value is assigned back to itself so that it is written again
                        // with the class change when Update runs.
                        if (userItemField.FromBaseType == false)
                        {
                            student[userItemField.InternalName] = student[userItemField.InternalName];
                        }
                    }

                    // needed for UpgradeClass
                    string userLoginName = (string)student["Benutzername"]; 
                    // The e-mail field is assigned back to itself in the same way, outside the
                    // custom-field loop.
                    student[FieldNames.eMail] = student[FieldNames.eMail];

                    // setting user class
                    SPFieldLookupValue userClass = new SPFieldLookupValue(targetClassItem.ID, targetClassItem.Title);
                    // The lookup is built from the target item's ID and title; ID 12 and title 5a
                    // give the stored value "12;#5a". The deactivated flag is cleared, so a moved
                    // student is always active afterwards.
                    student[FieldNames.Class] = userClass;
                    student[FieldNames.IsDeactivated] = false;

                    // Saved before any drive or directory change, so those later steps act on a
                    // student who is already assigned to the target class.
                    student.Update();

                    // The drive permissions and the directory call run with elevated privileges.
                    // Each SPSite opened in here is created in that context and disposed by its
                    // using block.
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        #region "primary network folder"
                        // set new user access to primary network drive                       
                        using (SPSite networkFolderSite = new SPSite((string)targetClassItem[FieldNames.NetworkDrive]))
                        {
                            // The class's network-drive field holds a site URL. Unsafe updates are
                            // allowed on the site and the web while role assignments and group
                            // membership change, and they are reset after web.Update.
                            networkFolderSite.AllowUnsafeUpdates = true;
                            using (SPWeb web = networkFolderSite.OpenWeb())
                            {
                                web.AllowUnsafeUpdates = true;

                                // The group is looked up by name. GetByName throws when no group
                                // has that name, which fails this student's move.
                                SPGroup networkDriveUsers = web.SiteGroups.GetByName(SiteGroupNames.Benutzer);

                                // Contributor rights are bound to the users group on the web
                                // before the student joins the group, so the group's members can
                                // write to the drive.
                                SPRoleDefinition webContributorRoleDefinition = web.RoleDefinitions.GetByType(SPRoleType.Contributor);
                                SPRoleAssignment roleAssignment = new SPRoleAssignment(networkDriveUsers);
                                roleAssignment.RoleDefinitionBindings.Add(webContributorRoleDefinition);
                                web.RoleAssignments.Add(roleAssignment);

                                // Missing fields become empty strings, so a student with no user
                                // name yields a login that is only the domain prefix.
                                UserInfo info = ValidateAndSetUserInfoParams(student);
                                // The login is the domain prefix plus the user name, for example
                                // prefix D\ and user name abc give D\abc. The e-mail, the display
                                // name and empty notes are passed with it.
                                networkDriveUsers.AddUser(obvoTixSchoolDomain + info.UserName, info.Email, info.Name, string.Empty);

                                web.Update();
                                web.AllowUnsafeUpdates = false;
                            }
                            networkFolderSite.AllowUnsafeUpdates = false;
                        }
                        // Second pass on the source class's drive site. The same contributor
                        // binding is added on that web, and the student is then taken out of its
                        // users group.
                        using (SPSite networkFolderSite = new SPSite((string)OldClassItem[FieldNames.NetworkDrive])) // remove user access from primary network drive
                        {
                            networkFolderSite.AllowUnsafeUpdates = true;
                            using (SPWeb web = networkFolderSite.OpenWeb())
                            {
                                web.AllowUnsafeUpdates = true;

                                SPGroup networkDriveUsers = web.SiteGroups.GetByName(SiteGroupNames.Benutzer);

                                SPRoleDefinition webContributorRoleDefinition = web.RoleDefinitions.GetByType(SPRoleType.Contributor);
                                SPRoleAssignment roleAssignment = new SPRoleAssignment(networkDriveUsers);
                                roleAssignment.RoleDefinitionBindings.Add(webContributorRoleDefinition);
                                web.RoleAssignments.Add(roleAssignment);

                                UserInfo info = ValidateAndSetUserInfoParams(student);
                                // EnsureUser resolves the login on this web and adds it to the
                                // site's users if needed, so that RemoveUser receives an SPUser
                                // object.
                                SPUser currentUser = web.EnsureUser(obvoTixSchoolDomain + info.UserName);

                                networkDriveUsers.RemoveUser(currentUser);

                                web.Update();

                                web.AllowUnsafeUpdates = false;
                            }
                            networkFolderSite.AllowUnsafeUpdates = false;
                        }
                        // Third pass on the source drive. The moved student gets read access
                        // through the readers group, which is created here if it cannot be found.
                        using (SPSite networkFolderSite = new SPSite((string)OldClassItem[FieldNames.NetworkDrive]))
                        {
                            // set readers group on source class drive for moved students
                            networkFolderSite.AllowUnsafeUpdates = true;
                            using (SPWeb web = networkFolderSite.OpenWeb())
                            {
                                web.AllowUnsafeUpdates = true;

                                SPGroup oldNetworkDriveUsers = null;
                                try
                                {
                                    // When the group is missing, GetByName throws. The exception
                                    // only goes to the console, and the null left in the variable
                                    // triggers the creation below.
                                    oldNetworkDriveUsers = web.SiteGroups.GetByName(SiteGroupNames.Reader);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                                if (oldNetworkDriveUsers == null)
                                {
                                    // The group is created under a literal name, with the elevated
                                    // web's current user as owner and default member, and is given
                                    // the Reader role on the web. The lookup after it uses
                                    // SiteGroupNames.Reader, so it succeeds only when that
                                    // constant equals the literal.
                                    web.SiteGroups.Add("Leser", web.CurrentUser, web.CurrentUser, string.Empty);
                                    SPGroup oldDriveUsers = web.SiteGroups["Leser"];
                                    SPRoleDefinition webReaderRoleDefinition = web.RoleDefinitions.GetByType(SPRoleType.Reader);
                                    SPRoleAssignment roleAssignment = new SPRoleAssignment(oldDriveUsers);
                                    roleAssignment.RoleDefinitionBindings.Add(webReaderRoleDefinition);
                                    web.RoleAssignments.Add(roleAssignment);
                                    oldNetworkDriveUsers = web.SiteGroups.GetByName(SiteGroupNames.Reader);
                                }

                                // Same user-info mapping as for the target drive, this time adding
                                // the student to the readers group.
                                UserInfo info = ValidateAndSetUserInfoParams(student);
                                oldNetworkDriveUsers.AddUser(obvoTixSchoolDomain + info.UserName, info.Email, info.Name, string.Empty);

                                web.Update();

                                web.AllowUnsafeUpdates = false;
                            }
                            networkFolderSite.AllowUnsafeUpdates = false;
                        }
                        #endregion
                        // The school types of both classes are loaded from the school-type list,
                        // using the lookup ID stored on each class item.
                        SPListItem neuJgst, alterJgst;
                        // get school types of current and old class
                        neuJgst = getSchoolTypeByID(new SPFieldLookupValue(targetClassItem[FieldNames.SchoolType].ToString()).LookupId);
                        alterJgst = getSchoolTypeByID(new SPFieldLookupValue(OldClassItem[FieldNames.SchoolType].ToString()).LookupId);

                        // get service client
                        UserDirectoryServiceClient so = WebServicesConfiguration.UserDirectoryServiceClient;

                        // Passes the old and new school-type abbreviations and the class names
                        // prefixed by school year, the current year for the old class and the next
                        // year for the new one. For example, setting 12 with classes 5a and 6a
                        // gives 12_5a and 13_6a. The login name captured before the save is passed
                        // as well.
                        so.UpgradeClass(alterJgst["Kuerzel"].ToString(), getSchuljahr() + "_" + OldClassItem.Title,
                            neuJgst["Kuerzel"].ToString(), getNextSchuljahr() + "_" + targetClassItem.Title, userLoginName);
                    });

                    // Reached only when the whole step for this student succeeded. Only then are
                    // the flags reset and the student counted.
                    student.Web.AllowUnsafeUpdates = false;
                    student.Web.Site.AllowUnsafeUpdates = false;
                    studentsAdded = studentsAdded + 1;
                }
                catch(Exception ex)
                {
                    // Only the exception message is kept, as one line of the report.
                    sb.AppendLine(ex.Message);
                }
            }

            // True only when every found student was moved. When no ID matched an item, 0 equals
            // 0, so the method returns true with a "0 von 0" message.
            bool succeeded = studentsAdded == totalStudentCount;

            if (succeeded)
            {
                // Both numbers are equal here, for example 3 von 3.
                message = string.Format("{0} von {1} gewählten Schülern wurden versetzt.", studentsAdded, totalStudentCount);
            }
            else
            {
                // The error lines follow the colon directly, one per failed student. For example,
                // 2 von 3 is followed by a single error line.
                message = string.Format("{0} von {1} gewählten Schülern wurden versetzt. Folgende Fehler sind aufgetaucht:{2}", studentsAdded, totalStudentCount, sb.ToString());
            }

            return succeeded;
        }
        /// <summary>
        /// Gibt die aktuelle Schuljahreszahl zurück
        /// </summary>
        /// <returns></returns>
        private static string getSchuljahr()
        {
            // Asks the common service for the SchoolYear setting on every call. Nothing is cached,
            // so each directory call in the move triggers two requests.
            CommonServiceClient cs = WebServicesConfiguration.CommonService;
            return cs.GetSettingItem("SchoolYear").ToString();
        }
        /// <summary>
        /// Gibt die nächste Schuljahreszahl zurück
        /// </summary>
        /// <returns></returns>
        private static string getNextSchuljahr()
        {
            // Convert.ToInt32 throws a FormatException on a non-numeric setting. Setting 12 gives
            // 13.
            int s = Convert.ToInt32(getSchuljahr()) + 1;
            return Convert.ToString(s);
        }
        /// <summary>
        /// Get school-type list item by school id.
        /// </summary>
        /// <param name="SchoolID">School type id</param>
        /// <returns>School type list item</returns>
        public SPListItem getSchoolTypeByID(int SchoolID)
        {
            // Runs under the caller's permissions and fetches the school URL again through the
            // instance client. The list is found by its URL and scanned item by item, and null
            // comes back when no ID matches.
            using (SPSite mysite = new SPSite(CommonService.GetSchoolUrl()))
            {
                using (SPWeb myweb = mysite.OpenWeb())
                {
                    SPList Classes = myweb.Lists[ListItemId.GetListByUrl(myweb, "Schularten")];
                    foreach (SPListItem item in Classes.Items)
                    {
                        if (item.ID == SchoolID)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Create a new student from a user request item.
        /// </summary>
        /// <param name="benutzerAnfragenId"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool CreateStudenFromUserRequestItem(int benutzerAnfragenId, out string message)
        {
            // succeded starts true. The default message is replaced by tmpmessage once the
            // elevated block returns, or by the exception text if it fails.
            bool succeded = true;
            message = "Angefragter Benutzer wurde angelegt";
            string tmpmessage = string.Empty;
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(obvoTixSchoolUrl))
                    {
                        site.AllowUnsafeUpdates = true;
                        using (SPWeb web = site.OpenWeb())
                        {
                            web.AllowUnsafeUpdates = true;

                            // The request list and the student list are both resolved through the
                            // URL helper on the same elevated web.
                            SPList benutzerAnfragen = web.Lists[ListItemId.GetListByUrl(web, FieldNames.Benutzeranfrage)];
                            SPListItemCollection benutzerAnfragenCol = benutzerAnfragen.Items;

                            // GetItemById throws for an unknown request ID, which ends in the
                            // catch block below with false.
                            SPListItem benutzerAnfrage = benutzerAnfragenCol.GetItemById(benutzerAnfragenId);

                            SPList benutzerList = web.Lists[ListItemId.GetListByUrl(web, FieldNames.Student)];
                            SPListItemCollection benutzerCol = benutzerList.Items;

                            // Only request fields that are not null are copied: last name to the
                            // family-name field, first name, password and class. The other fields
                            // keep the list's defaults.
                            SPListItem newBenutzer = benutzerCol.Add();
                            // creating new user
                            if (benutzerAnfrage["Nachname"] != null)
                                newBenutzer["Familienname"] = benutzerAnfrage["Nachname"];
                            if (benutzerAnfrage["Vorname"] != null)
                                newBenutzer["Vorname"] = benutzerAnfrage["Vorname"];
                            // Built before the save from the request's first and last names. A
                            // null name formats as empty text.
                            tmpmessage = string.Format("{0} {1} wurde als Benutzer angelegt.", benutzerAnfrage["Vorname"], benutzerAnfrage["Nachname"]);
                            if (benutzerAnfrage["Passwort"] != null)
                                newBenutzer["Passwort"] = benutzerAnfrage["Passwort"];
                            if (benutzerAnfrage["Klasse"] != null)
                                newBenutzer["Klasse"] = benutzerAnfrage["Klasse"];
                            // setting default values
                            newBenutzer["EMail"] = "";
                            // Together with the empty e-mail above, these defaults are written for
                            // every created student. The item is saved first and then the list.
                            newBenutzer["Kennwortzuruecksetzen"] = false;
                            newBenutzer.Update();
                            benutzerList.Update();

                            web.AllowUnsafeUpdates = false;
                        }
                        site.AllowUnsafeUpdates = false;
                    }
                });
                // Reached only when the elevated block returned without an exception.
                message = tmpmessage;
            }
            catch (Exception ex)
            {
                // The exception is traced with Unexpected severity, and its message becomes the
                // out message.
                SPDiagnosticsService diagsvc = SPDiagnosticsService.Local;
                diagsvc.WriteTrace(0,
                new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error),
                TraceSeverity.Unexpected, ex.Message, ex.StackTrace);

                succeded = false;
                message = ex.Message;
            }

            return succeded;
        }
        /// <summary>
        /// Works only for current site.
        /// </summary>
        /// <returns></returns>
        public List<SPListItem> GetAllClasses()
        {
            // Collects every item of the class list in list order, running with elevated rights.
            // An empty list comes back when the class list has no items.
            List<SPListItem> classList = new List<SPListItem>();

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(obvoTixSchoolUrl))
                {
                    site.AllowUnsafeUpdates = true;
                    using (SPWeb web = site.OpenWeb())
                    {
                        web.AllowUnsafeUpdates = true;

                        SPList classes = web.Lists[ListItemId.GetListByUrl(web, FieldNames.ClassListUrl)];
                        foreach (SPListItem item in classes.Items)
                        {
                            classList.Add(item);
                        }

                        web.AllowUnsafeUpdates = false;
                    }
                    site.AllowUnsafeUpdates = false;
                }
            });

            return classList;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns>A list of all student items in all classes</returns>
        /// <remarks>See http://sharepoint.stackexchange.com/questions/81523/sharepoint-2010-workflow-not-working-with-jquery-confirmation-plugin-when-sender and http://msdn.microsoft.com/en-us/library/ms437580.aspx </remarks>
        public List<SPListItem> GetAllStudents()
        {

            // Collects every item of the student list, with no filter by class.
            List<SPListItem> studentList = new List<SPListItem>();

            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The site and web stay open: callers update the returned items through them.
                SPSite site = new SPSite(obvoTixSchoolUrl);
                // Unsafe updates are on only while reading and are reset before returning. Callers
                // that save these items switch the flags on themselves, as AddStudentsToClassSite
                // does through student.Web.
                site.AllowUnsafeUpdates = true;
                SPWeb web = site.OpenWeb();
                web.AllowUnsafeUpdates = true;

                SPList benutzerListe = web.Lists[ListItemId.GetListByUrl(web, FieldNames.Student)];
                foreach (SPListItem item in benutzerListe.Items)
                {
                    studentList.Add(item);
                }

                web.AllowUnsafeUpdates = false;
                site.AllowUnsafeUpdates = false;
            });

            return studentList;
        }
                
        /// <summary>
        /// Get current class list item.  ONLY WORKS in obvoTix.School site's context.
        /// </summary>
        /// <param name="ClassID">Class id</param>
        /// <returns>Current class list item</returns>
        public SPListItem GetClassByID(int ClassID)
        {
            // Runs under the caller's permissions. When a match is found, the method returns from
            // inside the loop, so the flag resets below run only in the not-found case; the using
            // blocks still dispose the site and web.
            using (SPSite site = new SPSite(obvoTixSchoolUrl))
            {
                site.AllowUnsafeUpdates = true;
                using (SPWeb web = site.OpenWeb())
                {
                    web.AllowUnsafeUpdates = true;

                    SPList Classes = web.Lists[ListItemId.GetListByUrl(web, FieldNames.ClassListUrl)];
                    foreach (SPListItem item in Classes.Items)
                    {
                        if (item.ID == ClassID)
                        {
                            return item;
                        }
                    }

                    web.AllowUnsafeUpdates = false;
                }
                site.AllowUnsafeUpdates = false;
            }

            return null;
        }

        /// <summary>
        /// Searches a list that is already loaded, for example from GetAllClasses, without opening
        /// the site. Both a null list and no match give null.
        /// </summary>
        public SPListItem GetClassByID(List<SPListItem> items, int ClassID)
        {
            if (items != null)
                return items.Where(x => x.ID == ClassID).FirstOrDefault();
            else
                return null;
        }

        /// <summary>
        /// Get SP List room item by ID
        /// </summary>
        /// <param name="RoomID">Room id</param>
        /// <returns>SP List item</returns>
        public SPListItem GetRoomByID(int RoomID)
        {
            // Same pattern as GetClassByID, applied to the room list. Null comes back when no room
            // has the ID.
            using (SPSite site = new SPSite(obvoTixSchoolUrl))
            {
                site.AllowUnsafeUpdates = true;
                using (SPWeb web = site.OpenWeb())
                {
                    web.AllowUnsafeUpdates = true;

                    SPList Rooms = web.Lists[ListItemId.GetListByUrl(web, FieldNames.ClassRoom)];
                    foreach (SPListItem item in Rooms.Items)
                    {
                        if (item.ID == RoomID)
                        {

                            return item;
                        }
                    }

                    web.AllowUnsafeUpdates = false;
                }
                site.AllowUnsafeUpdates = false;
            }
            return null;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="accessType"></param>
        /// <param name="computerItemId"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool ManageComputerInternetAccess(InternetAccessLockType accessType, int computerItemId, out string message)
        {
            // Lock sets the flag to true, and any other enum value sets it to false. An unknown
            // item ID makes GetItemById throw, which is traced and returns false with the
            // exception text.
            bool succeeded = true;
            message = string.Empty;
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(obvoTixSchoolUrl))
                    {
                        site.AllowUnsafeUpdates = true;
                        using (SPWeb web = site.OpenWeb())
                        {
                            web.AllowUnsafeUpdates = true;

                            SPList list = web.Lists[ListItemId.GetListByUrl(web, FieldNames.Computer)];
                            SPListItem computer = list.Items.GetItemById(computerItemId);

                            if (accessType == InternetAccessLockType.Lock)
                            {
                                computer[FieldNames.InternetAccessLock] = true;
                            }
                            else
                            {
                                computer[FieldNames.InternetAccessLock] = false;
                            }

                            computer.Update();
                            web.AllowUnsafeUpdates = false;
                        }
                        site.AllowUnsafeUpdates = false;
                    }
                });
            }
            catch (Exception ex)
            {
                SPDiagnosticsService diagsvc = SPDiagnosticsService.Local;
                diagsvc.WriteTrace(0,
                new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error),
                TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                succeeded = false;
                message = ex.Message;
            }

            return succeeded;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="accessType"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public bool ManageRoomInternetAccess(InternetAccessLockType accessType, int itemId)
        {
            // Has no try block, so exceptions reach the caller, and true is returned whenever
            // nothing was thrown. The list is found by its display title instead of the URL
            // helper. Unlock clears the flag and any other value sets it, which is the reverse
            // default of the out-message overloads.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(CommonService.GetSchoolUrl()))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        web.AllowUnsafeUpdates = true;
                        SPList list = web.Lists["Räume"];

                        SPListItem item = list.Items.GetItemById(itemId);
                        if (accessType == InternetAccessLockType.Unlock)
                            item["Internetsperre"] = false;
                        else
                            item["Internetsperre"] = true;

                        item.Update();
                        web.AllowUnsafeUpdates = false;
                    }
                }
            });
            return true;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="accessType"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public bool ManageComputerInternetAccess(InternetAccessLockType accessType, int itemId)
        {
            // Same as the room method, for the list titled Computer. It also differs from the
            // out-message overload in its default: values other than Unlock lock here, while there
            // values other than Lock unlock.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(CommonService.GetSchoolUrl()))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        web.AllowUnsafeUpdates = true;
                        SPList list = web.Lists["Computer"];

                        SPListItem item = list.Items.GetItemById(itemId);
                        if (accessType == InternetAccessLockType.Unlock)
                            item["Internetsperre"] = false;
                        else
                            item["Internetsperre"] = true;

                        item.Update();
                        web.AllowUnsafeUpdates = false;
                    }
                }
            });
            return true;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="accessType"></param>
        /// <param name="userItemId"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool ManageUsersInternetAccess(InternetAccessLockType accessType, int userItemId, out string message)
        {
            // Same pattern as the computer overload with a message, applied to an item of the
            // student list.
            bool succeeded = true;
            message = string.Empty;
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(obvoTixSchoolUrl))
                    {
                        site.AllowUnsafeUpdates = true;
                        using (SPWeb web = site.OpenWeb())
                        {
                            web.AllowUnsafeUpdates = true;

                            SPList list = web.Lists[ListItemId.GetListByUrl(web, FieldNames.Student)];
                            SPListItemCollection listItems = list.Items;

                            SPListItem user = listItems.GetItemById(userItemId);

                            if (accessType == InternetAccessLockType.Lock)
                            {
                                user[FieldNames.InternetAccessLock] = true;
                            }
                            else
                            {
                                user[FieldNames.InternetAccessLock] = false;
                            }

                            user.Update();
                            web.AllowUnsafeUpdates = false;
                        }
                        site.AllowUnsafeUpdates = false;
                    }
                });
            }
            catch (Exception ex)
            {
                SPDiagnosticsService diagsvc = SPDiagnosticsService.Local;
                diagsvc.WriteTrace(0,
                new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error),
                TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                succeeded = false;
                message = ex.Message;
            }

            return succeeded;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="roomId"></param>
        /// <param name="BsaSchulart"></param>
        /// <param name="BsaKlasse"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool SetBSAMode(int roomId, string BsaSchulart, string BsaKlasse, out string message)
        {
            bool succeeded = true;
            // BSA is switched off when either argument is null or empty, for example a school type
            // with an empty class. Whitespace is not treated as empty here, so a blank school type
            // with class 5a keeps BSA on.
            bool setBsaOff = string.IsNullOrEmpty(BsaSchulart) || string.IsNullOrEmpty(BsaKlasse);
            message = string.Empty;
            string tmpmessage = string.Empty;
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(obvoTixSchoolUrl))
                    {
                        site.AllowUnsafeUpdates = true;
                        using (SPWeb web = site.OpenWeb())
                        {
                            web.AllowUnsafeUpdates = true;

                            SPList list = web.Lists[ListItemId.GetListByUrl(web, FieldNames.ClassRoom)];
                            SPListItemCollection listItems = list.Items;

                            SPListItem room = listItems.GetItemById(roomId);
                            // string.Format turns null into empty text, so Trim never sees null.
                            // In the blank example above, an empty school type is stored while BSA
                            // stays true.
                            room["BsaSchulart"] = string.Format("{0}", BsaSchulart).Trim();
                            room["BsaKlasse"] = string.Format("{0}", BsaKlasse).Trim();
                            room["BSA"] = !setBsaOff;
                            room[SPBuiltInFieldId.Title] = room[SPBuiltInFieldId.Title]; // update title; otherwise sharepoint doesn't update automatically
                            // The message is the room title as read before the save.
                            tmpmessage = string.Format("{0}", room[SPBuiltInFieldId.Title]);
                            
                            room.Update();
                            list.Update();
                            web.AllowUnsafeUpdates = false;
                        }
                        site.AllowUnsafeUpdates = false;
                    }
                });
                message = tmpmessage;
            }
            catch (Exception ex)
            {
                SPDiagnosticsService diagsvc = SPDiagnosticsService.Local;
                diagsvc.WriteTrace(0,
                new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error),
                TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                succeeded = false;
                message = ex.Message;
            }

            return succeeded;
        }
        #endregion

        #region "Private Methods"
        /// <summary>
        /// Get current parent class list item.  ONLY WORKS in obvoTix.School site's context.
        /// </summary>
        /// <param name="userItem">Student user list item</param>
        /// <returns>Current parent class list item</returns>
        private SPListItem GetParentClassItem(SPListItem userItem)
        {
            try
            {
                // The class field's string form, id;#title, is parsed to get the ID, and the class
                // item is then loaded by that ID with elevated rights. Any exception, such as an
                // unknown ID, is traced and yields null.
                int classId = new SPFieldLookupValue(userItem["Klasse"] as string).LookupId;
                SPListItem classItem = null;

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite site = new SPSite(obvoTixSchoolUrl))
                    {
                        site.AllowUnsafeUpdates = true;
                        using (SPWeb web = site.OpenWeb())
                        {
                            web.AllowUnsafeUpdates = true;

                            SPList classList = web.Lists[ListItemId.GetListByUrl(web, FieldNames.ClassListUrl)];
                            SPListItemCollection classes = classList.Items;
                            classItem = classes.GetItemById(classId);

                            web.AllowUnsafeUpdates = false;
                        }
                        site.AllowUnsafeUpdates = false;
                    }
                });

                return classItem;
            }
            catch (Exception ex)
            {
                SPDiagnosticsService diagsvc = SPDiagnosticsService.Local;
                diagsvc.WriteTrace(0,
                new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error),
                TraceSeverity.Unexpected, ex.Message, ex.StackTrace);

                return null;
            }
        }

        /// <summary>
        /// Validate and set userinfo parameter.
        /// This method returns always a UserInfo object.
        /// </summary>
        /// <param name="studentItem">Student list item </param>
        /// <returns>UserInfo object</returns>
        private UserInfo ValidateAndSetUserInfoParams(SPListItem studentItem)
        {

            // Each field that is null or empty maps to an empty string, so the result never holds
            // null values. The display name is set only when both first and last name are present;
            // a first name without a last name gives an empty name.
            UserInfo userInfo = new UserInfo();
            if (studentItem["Benutzername"] != null
                && !string.IsNullOrEmpty(studentItem["Benutzername"].ToString()))
                userInfo.UserName = studentItem["Benutzername"].ToString();
            else
                userInfo.UserName = string.Empty;
            if (studentItem[FieldNames.eMail] != null
                && !string.IsNullOrEmpty(studentItem[FieldNames.eMail].ToString()))
                userInfo.Email = studentItem[FieldNames.eMail].ToString();
            else
                userInfo.Email = string.Empty;
            if (studentItem[FieldNames.FirstName] != null
                && !string.IsNullOrEmpty(studentItem[FieldNames.FirstName].ToString())
                && studentItem[FieldNames.LastName] != null
                && !string.IsNullOrEmpty(studentItem[FieldNames.LastName].ToString()))
                userInfo.Name = string.Format("{0} {1}", studentItem[FieldNames.FirstName].ToString(), studentItem[FieldNames.LastName].ToString());
            else
                userInfo.Name = string.Empty;

            return userInfo;
        }

        #endregion
    }
}
