/*
 * Helper methods for a school SharePoint site, called from ribbon actions and computer-maintenance
 * jobs. Most methods open the site with elevated privileges, change one list item (a student's
 * class, a room's BSA or lock flag, a computer's lock flag) and report success through a bool and
 * an out message. The computer import and synchronization code reads Active Directory, DNS, a room
 * directory service and a client web service, and writes the results into the Computer list. That
 * path keeps shared state in instance fields: ImportNewComputers sets site, web and computerList
 * before InsertComputersToList and AddNewComputer read them, and GetPropertyValues fills
 * propValues just before it is read.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using obvoTix.School.SPRibbon.Communication;
using obvoTix.School.SPRibbon.Configuration;
using obvoTix.Shared;
using obvoTix.Shared.Classes;
using obvoTix.Shared.Enums;
using obvoTix.ServiceReferences.ClientWebService;
using obvoTix.ServiceReferences.CommonService;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.ServiceModel;
using System.Linq;

namespace obvoTix.School.SPRibbon.Helper
{
    /// <summary>
    /// Each instance opens its own SPSite and SPWeb per call. The only state kept between calls is
    /// the fields below, which the computer import and synchronization methods use.
    /// </summary>
    public class SPRibbonHelper
    {
        /// <summary>
        /// Set only by ImportNewComputers, from the list named by SPSchoolUrlEnums.DomainsListName.
        /// Each item's Title is taken as a dotted domain name.
        /// </summary>
        SPList domainList;
        /// <summary>
        /// Set by ImportNewComputers and ExecuteComputerSynchronization. InsertComputersToList and
        /// AddNewComputer read this field instead of a parameter, so they depend on
        /// ImportNewComputers having assigned it first.
        /// </summary>
        SPList computerList;
        /// <summary>
        /// Assigned by the using statement in ImportNewComputers.
        /// </summary>
        SPSite site;
        /// <summary>
        /// Assigned in ImportNewComputers. AddNewComputer passes this field to GetLookUpValue, so
        /// it must be set by that method before AddNewComputer runs.
        /// </summary>
        SPWeb web;
        /// <summary>
        /// Computed once when the type is first used, by a service call, and given a trailing
        /// backslash so a user name can be appended directly. If that call throws, the type cannot
        /// be initialized.
        /// </summary>
        public static readonly string obvoTixSchoolDomain = WebServicesConfiguration.CommonService.GetDomain() + @"\";

        /// <summary>
        /// Static and writable. Most methods open this site. getSchoolTypeByID, the two-argument
        /// lock methods and the computer jobs instead ask CommonService.GetSchoolUrl for the site.
        /// </summary>
        public static string obvoTixSchoolUrl = "https://intranet.example/schulkonsole";

        /// <summary>
        /// One service client per helper instance, taken from configuration when the instance is
        /// constructed.
        /// </summary>
        private CommonServiceClient CommonService = WebServicesConfiguration.CommonService;

        #region Versetzen
        /// <summary>
        /// Moves the given students into the target class and marks them active again. The class is
        /// checked before the student list, so a missing class is reported even when no IDs are
        /// passed. Students are loaded with GetAllStudents because those items keep their site and
        /// web open, which lets st.Web be used and Update succeed here.
        /// </summary>
        public bool AddStudentsToClassSite(List<int> studentIDs, int sourceClassID, int targetClassID, string LogTime, out string message)
        {
            // Set to true after any single student is saved, and never reset. With three IDs where
            // one student fails, the result is still true with the success message. The failure
            // only appears in the log.
            var returnCode = false;            
            message = string.Empty;

            try
            {
                var clientService = new SharePointService();
                // The lookup value written to each student is built from this item's ID and Title.
                var classItem = GetClassByID(targetClassID);
                
                if (classItem == null)
                {
                    message = "Zielklasse wurde nicht gefunden";
                    return false;
                }
                DirectoryService.WriteLog("Versetzen", "VERSETZEN", "Ziel-Klasse " + classItem.Title + " wurde gefunden...", LogLevels.Information, LogTypes.Filesystem);

                if (studentIDs == null || studentIDs.Count == 0)
                {
                    message = "Keine Schüler zum Versetzen angegeben";
                    return false;
                }

                // IDs that match no student are skipped without notice. If none match, the loop
                // never runs and the method returns false with the error message.
                var users = GetAllStudents();
                var usersToTransfer = users.Where(st => studentIDs.Contains(st.ID)).ToList();
                foreach (var st in usersToTransfer)
                {
                    // A failure for one student is logged and the loop moves on to the next.
                    try
                    {
                        // Schreibe Log
                        DirectoryService.WriteLog("Versetzen", "VERSETZEN", "Schüler " + st["Benutzername"].ToString() + " wird versetzt...", LogLevels.Information, LogTypes.Filesystem);

                        // Unsafe updates are switched on for every student's web and site, and
                        // switched off again after that student's Update.
                        st.Web.AllowUnsafeUpdates = true;
                        st.Web.Site.AllowUnsafeUpdates = true;

                        // Update der Properties, damit wird das Attribut-Template korrekt der UserInfo-Liste angepasst
                        foreach (SPField field in st.Fields)
                        {
                            // Only fields added to the list, not those inherited from the base
                            // content type, are written back to themselves.
                            if (!field.FromBaseType)
                            {
                                st[field.InternalName] = st[field.InternalName];
                            }
                        }

                        // Hole Benutzername
                        string sUsername = (string)st["Benutzername"];

                        // Setze eMail-Adresse direkt in der Liste Schüler
                        st[FieldNames.eMail] = st[FieldNames.eMail];

                        // Klasse neu setzen:
                        // Erstelle FeldLookup-Wert - Werte dabei laden
                        SPFieldLookupValue val = new SPFieldLookupValue(classItem.ID, classItem.Title);

                        // Neue Klasse setzen
                        st[FieldNames.Class] = val;

                        // Schüler wieder normal wählbar machen
                        st[FieldNames.IsDeactivated] = false;

                        // Saves the class lookup, the re-written fields and the cleared
                        // deactivation flag in one update.
                        st.Update();

                        st.Web.AllowUnsafeUpdates = false;
                        st.Web.Site.AllowUnsafeUpdates = false;

                        // Reaching this line means this student's Update did not throw.
                        returnCode = true;
                    }
                    catch (Exception ex)
                    {
                        DirectoryService.WriteLog("Versetzen", "VERSETZEN", ex.Message, LogLevels.Error, LogTypes.Filesystem);
                    }
                }

                if (returnCode)
                    message = string.Format("Schüler wurden erfolgreich versetzt.");
                else
                    message = string.Format("Fehler sind beim Versetzen aufgetreten.");

                // The outer catch handles only failures outside the per-student loop, such as
                // loading the class or the student list.
                return returnCode;
            }
            catch (Exception ex)
            {
                DirectoryService.WriteLog("Versetzen", "VERSETZEN", ex.Message, LogLevels.Error, LogTypes.Filesystem);
                return false;
            }
        }

        /// <summary>
        /// Reads the SchoolYear setting from the common service and returns it as text. ToString is
        /// called on the result directly.
        /// </summary>
        private static string getSchuljahr()
                {
                    CommonServiceClient commonService = WebServicesConfiguration.CommonService;
                    return commonService.GetSettingItem("SchoolYear").ToString();
                }

        /// <summary>
        /// Returns the item of the list found by the URL "Schularten" whose ID equals SchoolID, or
        /// null if none matches. Every item in the list is read to find it.
        /// </summary>
        public SPListItem getSchoolTypeByID(int SchoolID)
        {
            SPListItem schoolItem = null;

            // Runs as the application pool account, so the lookup does not depend on the current
            // user's permissions.
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite site = new SPSite(CommonService.GetSchoolUrl()))
                {
                    using (SPWeb oWeb = site.OpenWeb())
                    {
                        SPList schoolList = oWeb.Lists[ListItemId.GetListByUrl(oWeb, "Schularten")];
                        foreach (SPListItem item in schoolList.Items)
                        {
                            if (item.ID == SchoolID)
                            {
                                schoolItem = item;
                            }
                        }
                    }
                }
            });
            return schoolItem;
        }
        #endregion

        #region Benutzeranfragen

        /// <summary>
        /// Turns a pending user request into a student item and then deletes the request. Only the
        /// name, password, user name and class fields are copied from the request, and each only
        /// when it is not null. EMail is always cleared and the password-reset flag is always
        /// false. A request ID that does not exist makes GetItemById throw, which is caught: the
        /// method returns false and message holds the exception text.
        /// </summary>
        public bool CreateStudenFromUserRequestItem(int benutzerAnfragenId, out string message)
        {
            var returnCode = true;
            message = "Angefragter Benutzer wurde angelegt";
            string tmpmessage = string.Empty;

            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite oSite = new SPSite(SPRibbonHelper.obvoTixSchoolUrl))
                    {
                        oSite.AllowUnsafeUpdates = true;

                        using (SPWeb oWeb = oSite.OpenWeb())
                        {
                            oWeb.AllowUnsafeUpdates = true;
                            SPList benutzerAnfragenlist = oWeb.Lists[ListItemId.GetListByUrl(oWeb, FieldNames.Benutzeranfrage)];
                            SPListItemCollection benutzerAnfragenItemCol = benutzerAnfragenlist.Items;
                            SPListItem currentAnfrage = benutzerAnfragenItemCol.GetItemById(benutzerAnfragenId);

                            // Lade Student-Liste und lege neuen SPListItem an
                            SPList studentList = oWeb.Lists[ListItemId.GetListByUrl(oWeb, FieldNames.Student)];
                            SPListItemCollection studentItemCol = studentList.Items;
                            SPListItem newStudentItem = studentItemCol.Add();

                            if (currentAnfrage["Nachname"] != null)
                                newStudentItem["Familienname"] = currentAnfrage["Nachname"];
                            if (currentAnfrage["Vorname"] != null)
                                newStudentItem["Vorname"] = currentAnfrage["Vorname"];
                            // Built even when a name field is null, in which case string.Format
                            // puts an empty string in its place.
                            tmpmessage = string.Format("{0} {1} wurde als Benutzer angelegt.", currentAnfrage["Vorname"], currentAnfrage["Nachname"]);

                            if (currentAnfrage["Passwort"] != null)
                                newStudentItem["Passwort"] = currentAnfrage["Passwort"];

                            if (currentAnfrage["Benutzername"] != null)
                                newStudentItem["Benutzername"] = currentAnfrage["Benutzername"];
                            if (currentAnfrage["Klasse"] != null)
                                newStudentItem["Klasse"] = currentAnfrage["Klasse"];

                            newStudentItem["EMail"] = "";

                            newStudentItem["Kennwortzuruecksetzen"] = false;

                            // The student is saved before the request is deleted, so a failure
                            // while creating the student leaves the request in place.
                            newStudentItem.Update();


                            // Lösche die Anfrage
                            currentAnfrage.Delete();

                            oWeb.AllowUnsafeUpdates = false;
                        }
                        oSite.AllowUnsafeUpdates = false;
                    }
                });
                // Copied out after the delegate returns, because the out parameter cannot be
                // assigned inside the anonymous method.
                message = tmpmessage;
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                returnCode = false;
                message = ex.Message;
            }
            return returnCode;
        }

        #endregion







        /// <summary>
        /// Loads every item of the class list found by FieldNames.ClassListUrl into a new list. A
        /// list with no items gives an empty result, not null.
        /// </summary>
        public List<SPListItem> GetAllClasses()
        {
            List<SPListItem> classList = new List<SPListItem>();

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite oSite = new SPSite(SPRibbonHelper.obvoTixSchoolUrl))
                {
                    oSite.AllowUnsafeUpdates = true;

                    using (SPWeb oWeb = oSite.OpenWeb())
                    {
                        oWeb.AllowUnsafeUpdates = true;
                        SPList studentList = oWeb.Lists[ListItemId.GetListByUrl(oWeb, FieldNames.ClassListUrl)];
                        foreach (SPListItem item in studentList.Items)
                        {
                            classList.Add(item);
                        }
                        oWeb.AllowUnsafeUpdates = false;
                    }
                    oSite.AllowUnsafeUpdates = false;
                }
            });
            return classList;
        }

        /// <summary>
        /// Loads every item of the student list. Unlike the other loaders it does not dispose the
        /// site or web, and AddStudentsToClassSite relies on this.
        /// </summary>
        public List<SPListItem> GetAllStudents()
        {
            List<SPListItem> studentList = new List<SPListItem>();

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                // The site and web stay open: callers update the returned items through them.
                SPSite oSite = new SPSite(SPRibbonHelper.obvoTixSchoolUrl);
                oSite.AllowUnsafeUpdates = true;

                SPWeb oWeb = oSite.OpenWeb();
                oWeb.AllowUnsafeUpdates = true;
                SPList schulerList = oWeb.Lists[ListItemId.GetListByUrl(oWeb, FieldNames.Student)];
                foreach (SPListItem item in schulerList.Items)
                {
                    studentList.Add(item);
                }
                // Only the flags are reset. The web and site objects themselves stay alive.
                oWeb.AllowUnsafeUpdates = false;
                oSite.AllowUnsafeUpdates = false;
            });
            return studentList;
        }

        /// <summary>
        /// Scans the whole class list and keeps the item whose ID equals ClassID. Returns null when
        /// nothing matches.
        /// </summary>
        public SPListItem GetClassByID(int ClassID)
        {
            SPListItem classItem = null;

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite oSite = new SPSite(SPRibbonHelper.obvoTixSchoolUrl))
                {
                    oSite.AllowUnsafeUpdates = true;

                    using (SPWeb oWeb = oSite.OpenWeb())
                    {
                        oWeb.AllowUnsafeUpdates = true;
                        SPList classList = oWeb.Lists[ListItemId.GetListByUrl(oWeb, FieldNames.ClassListUrl)];
                        foreach (SPListItem item in classList.Items)
                        {
                            if (item.ID == ClassID)
                            {
                                classItem = item;
                            }
                        }
                        oWeb.AllowUnsafeUpdates = false;
                    }
                    oSite.AllowUnsafeUpdates = false;
                }
            });
            return classItem;
        }

        /// <summary>
        /// Works only on an already loaded list, with no SharePoint call. A null list or a missing
        /// ID both give null.
        /// </summary>
        public SPListItem GetClassByID(List<SPListItem> items, int ClassID)
        {
            if (items != null)
            {
                return items.Where(x => x.ID == ClassID).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Same scan as GetClassByID, but over the room list found by FieldNames.ClassRoom.
        /// </summary>
        public SPListItem GetRoomByID(int RoomID)
        {
            SPListItem roomItem = null;

            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite oSite = new SPSite(SPRibbonHelper.obvoTixSchoolUrl))
                {
                    oSite.AllowUnsafeUpdates = true;

                    using (SPWeb oWeb = oSite.OpenWeb())
                    {
                        oWeb.AllowUnsafeUpdates = true;
                        SPList roomList = oWeb.Lists[ListItemId.GetListByUrl(oWeb, FieldNames.ClassRoom)];
                        foreach (SPListItem item in roomList.Items)
                        {
                            if (item.ID == RoomID)
                            {
                                roomItem = item;
                            }
                        }
                        oWeb.AllowUnsafeUpdates = false;
                    }
                    oSite.AllowUnsafeUpdates = false;
                }
            });
            return roomItem;
        }

        #region Internetsperre - Räume
        /// <summary>
        /// Sets or clears the internet lock flag of one computer in the list found by
        /// FieldNames.Computer. Only InternetAccessLockType.Lock sets the flag, and any other value
        /// clears it. Errors are traced and returned through message, with false.
        /// </summary>
        public bool ManageComputerInternetAccess(InternetAccessLockType accessType, int computerItemId, out string message)
        {
            var returnCode = true;
            message = string.Empty;

            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite oSite = new SPSite(SPRibbonHelper.obvoTixSchoolUrl))
                    {
                        oSite.AllowUnsafeUpdates = true;

                        using (SPWeb oWeb = oSite.OpenWeb())
                        {
                            oWeb.AllowUnsafeUpdates = true;
                            SPList computerList = oWeb.Lists[ListItemId.GetListByUrl(oWeb, FieldNames.Computer)];
                            SPListItem computerItem = computerList.Items.GetItemById(computerItemId);
                            if (accessType == InternetAccessLockType.Lock)
                            {
                                computerItem[FieldNames.InternetAccessLock] = true;
                            }
                            else
                            {
                                computerItem[FieldNames.InternetAccessLock] = false;
                            }
                            computerItem.Update();
                            oWeb.AllowUnsafeUpdates = false;
                        }
                        oSite.AllowUnsafeUpdates = false;
                    }
                });
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                returnCode = false;
                message = ex.Message;
            }
            return returnCode;
        }

        /// <summary>
        /// Uses the opposite test from the methods that take an out message: only Unlimited clears
        /// the "Internetsperre" flag, and every other value, Lock included, sets it. The list is
        /// taken by its title "Räume". The method always returns true, and exceptions from the
        /// elevated block reach the caller.
        /// </summary>
        public bool ManageRoomInternetAccess(InternetAccessLockType accessType, int itemId)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite oSite = new SPSite(CommonService.GetSchoolUrl()))
                {
                    using (SPWeb oWeb = oSite.OpenWeb())
                    {
                        oWeb.AllowUnsafeUpdates = true;
                        SPList classRoomList = oWeb.Lists["Räume"];
                        SPListItem item = classRoomList.Items.GetItemById(itemId);
                        if (accessType == InternetAccessLockType.Unlimited)
                            item["Internetsperre"] = false;
                        else
                            item["Internetsperre"] = true;
                        item.Update();

                        oWeb.AllowUnsafeUpdates = false;
                    }
                }
            });

            return true;
        }

        /// <summary>
        /// Same as ManageRoomInternetAccess, but for the list titled "Computer". It always returns
        /// true, and errors propagate to the caller.
        /// </summary>
        public bool ManageComputerInternetAccess(InternetAccessLockType accessType, int itemId)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate ()
            {
                using (SPSite oSite = new SPSite(CommonService.GetSchoolUrl()))
                {
                    using (SPWeb oWeb = oSite.OpenWeb())
                    {
                        oWeb.AllowUnsafeUpdates = true;
                        SPList classRoomList = oWeb.Lists["Computer"];
                        SPListItem item = classRoomList.Items.GetItemById(itemId);
                        if (accessType == InternetAccessLockType.Unlimited)
                            item["Internetsperre"] = false;
                        else
                            item["Internetsperre"] = true;

                        item.Update();

                        oWeb.AllowUnsafeUpdates = false;
                    }
                }
            });
            return true;
        }

        /// <summary>
        /// Sets the student's lock flag to true only when accessType is Lock. Any other value
        /// clears it.
        /// </summary>
        public bool ManageUsersInternetAccess(InternetAccessLockType accessType, int userItemId, out string message)
        {
            var returnCode = true;
            message = string.Empty;

            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite oSite = new SPSite(SPRibbonHelper.obvoTixSchoolUrl))
                    {
                        oSite.AllowUnsafeUpdates = true;

                        using (SPWeb oWeb = oSite.OpenWeb())
                        {
                            oWeb.AllowUnsafeUpdates = true;

                            SPList studentList = oWeb.Lists[ListItemId.GetListByUrl(oWeb, FieldNames.Student)];
                            SPListItemCollection studentItemCol = studentList.Items;
                            SPListItem studentItem = studentItemCol.GetItemById(userItemId);
                            studentItem[FieldNames.InternetAccessLock] = accessType == InternetAccessLockType.Lock;
                            studentItem.Update();

                            oWeb.AllowUnsafeUpdates = false;
                        }
                        oSite.AllowUnsafeUpdates = false;
                    }
                });
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                returnCode = false;
                message = ex.Message;
            }
            return returnCode;
        }

        #endregion

        #region BSA
        /// <summary>
        /// Turns BSA mode on for a room when both the school type and the class are given. If
        /// either is null or empty, both text fields are still written and BSA becomes false. For
        /// example, ("BS ", null) stores "BS" and "" and switches BSA off. On success, message
        /// holds the room's title.
        /// </summary>
        public bool SetBSAMode(int roomId, string BsaSchulart, string BsaKlasse, out string message)
        {
            var returnCode = true;
            message = string.Empty;
            string tmpmessage = string.Empty;

            // Decided once, before the elevated block, from the raw arguments and not from the
            // trimmed values. An argument of only spaces therefore still counts as given.
            bool setBsaOff = string.IsNullOrEmpty(BsaSchulart) || string.IsNullOrEmpty(BsaKlasse);

            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite oSite = new SPSite(SPRibbonHelper.obvoTixSchoolUrl))
                    {
                        oSite.AllowUnsafeUpdates = true;

                        using (SPWeb oWeb = oSite.OpenWeb())
                        {
                            oWeb.AllowUnsafeUpdates = true;

                            SPList classRoomList = oWeb.Lists[ListItemId.GetListByUrl(oWeb, FieldNames.ClassRoom)];
                            SPListItemCollection classRoomCollection = classRoomList.Items;
                            SPListItem classRoomItem = classRoomCollection.GetItemById(roomId);

                            // string.Format with "{0}" turns null into an empty string, so Trim is
                            // always called on a non-null value.
                            classRoomItem["BsaSchulart"] = string.Format("{0}", BsaSchulart).Trim();
                            classRoomItem["BsaKlasse"] = string.Format("{0}", BsaKlasse).Trim();
                            classRoomItem["BSA"] = !setBsaOff;
                            // The title is written back unchanged, so the item also contains a
                            // title change when Update runs.
                            classRoomItem[SPBuiltInFieldId.Title] = classRoomItem[SPBuiltInFieldId.Title];

                            tmpmessage = string.Format("{0}", classRoomItem[SPBuiltInFieldId.Title]);

                            classRoomItem.Update();
                            oWeb.AllowUnsafeUpdates = false;
                        }
                        oSite.AllowUnsafeUpdates = false;
                    }
                });
                message = tmpmessage;
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                returnCode = false;
                message = ex.Message;
            }
            return returnCode;
        }


        /// <summary>
        /// Looks up the class item that a user item points to through its "Klasse" lookup. The
        /// field is read as a string in lookup form (ID followed by ";#" and the title), and only
        /// its ID is used. Any failure, such as an ID that no longer exists, is traced and gives
        /// null.
        /// </summary>
        private SPListItem GetParentClassItem(SPListItem userItem)
        {
            try
            {
                int classId = new SPFieldLookupValue(userItem["Klasse"] as string).LookupId;
                SPListItem classItem = null;
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    using (SPSite oSite = new SPSite(SPRibbonHelper.obvoTixSchoolUrl))
                    {
                        oSite.AllowUnsafeUpdates = true;
                        using (SPWeb oWeb = oSite.OpenWeb())
                        {
                            oWeb.AllowUnsafeUpdates = true;
                            SPList classList = oWeb.Lists[ListItemId.GetListByUrl(oWeb, FieldNames.ClassListUrl)];
                            SPListItemCollection classCol = classList.Items;
                            classItem = classCol.GetItemById(classId);
                            oWeb.AllowUnsafeUpdates = false;
                        }
                        oSite.AllowUnsafeUpdates = false;
                    }
                });
                return classItem;
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                return null;
            }
        }
        #endregion

        #region Hilfsfunktionen Userprofil

        /// <summary>
        /// Builds a UserInfo from a student item. Every property is either filled or set to an
        /// empty string, never null. Name is set only when both first and last name are non-empty:
        /// first name "A" with an empty last name gives an empty Name, not "A ".
        /// </summary>
        private UserInfo ValidateAndSetUserInfoParams(SPListItem studentItem)
        {
            UserInfo userInfo = new UserInfo();

            // Lade Username
            if (studentItem["Benutzername"] != null && !string.IsNullOrEmpty(studentItem["Benutzername"].ToString()))
                userInfo.UserName = studentItem["Benutzername"].ToString();
            else
                userInfo.UserName = string.Empty;

            // Email
            if (studentItem[FieldNames.eMail] != null && !string.IsNullOrEmpty(studentItem[FieldNames.eMail].ToString()))
                userInfo.Email = studentItem[FieldNames.eMail].ToString();
            else
                userInfo.Email = string.Empty;

            // Name
            if (studentItem[FieldNames.FirstName] != null && !string.IsNullOrEmpty(studentItem[FieldNames.FirstName].ToString()) && 
                studentItem[FieldNames.LastName] != null && !string.IsNullOrEmpty(studentItem[FieldNames.LastName].ToString()))
                userInfo.Name = string.Format("{0} {1}", studentItem[FieldNames.FirstName].ToString(), studentItem[FieldNames.LastName].ToString());
            else
                userInfo.Name = string.Empty;

            return userInfo;
        }

        #endregion

        #region Internetsperre

        /// <summary>
        /// Refreshes every entry of the Computer list. For each computer it resolves an address
        /// through DNS, normalizes the title, description and room fields, clears the user, sets
        /// the room lookup from the room directory service and saves. It then asks the client web
        /// service for the computer's status and, if a client answers, stores its IP, MAC, gateway
        /// and logged-on user. The service client is closed in the finally block even when the
        /// elevated block fails.
        /// </summary>
        internal void ExecuteComputerSynchronization()
        {
            ClientWebServiceClient clientWebService = new ClientWebServiceClient(new WSHttpBinding(SecurityMode.Transport), new EndpointAddress("https://clients.example:43123/Services/ClientWebService.svc"));

            // Held in a variable so that it can run under RunWithElevatedPrivileges inside the try
            // block below.
            Microsoft.SharePoint.SPSecurity.CodeToRunElevated prv = delegate ()
            {
                using (SPSite oSite = new SPSite(CommonService.GetSchoolUrl()))
                {
                    using (SPWeb oWeb = oSite.OpenWeb())
                    {
                        EventFiring oEvent = new EventFiring();
                        // Called before the loop, and EnableHandleEventFiring is called after it.
                        // Everything written in between happens between those two calls.
                        oEvent.DisableHandleEventFiring();

                        oWeb.AllowUnsafeUpdates = true;

                        // Also stored in the computerList field.
                        computerList = GetComputerList(oWeb);

                        foreach (SPListItem cItem in computerList.Items)
                        {
                            if (string.IsNullOrEmpty(cItem.Title)) continue;

                            // Versuche eine IP-Adresse abrufen
                            var ipAdress = GetComputerIpAdress(cItem.Title);
                            // Computers whose name cannot be resolved are left untouched, with no
                            // normalization and no status query.
                            if (string.IsNullOrEmpty(ipAdress))
                                continue;

                            // Normalisiert die Listeneinträge
                            ValidateAndUpdateFieldValueFromItem(cItem, obvoTix.Shared.Enums.SPFieldNames.Title);
                            ValidateAndUpdateFieldValueFromItem(cItem, obvoTix.Shared.Enums.SPFieldNames.Description);
                            ValidateAndUpdateFieldValueFromItem(cItem, obvoTix.Shared.Enums.SPFieldNames.Room);
                            // Clears the user field. It is filled again only if the status report
                            // below contains a logged-on user, so a computer whose client does not
                            // answer is saved with no user.
                            ValidateAndUpdateFieldPeopleValue(cItem, oWeb, obvoTix.Shared.Enums.SPFieldNames.User, string.Empty);

                            // The room returned by the directory service is matched by title in
                            // the room list, and GetLookUpValue creates the room if it does not
                            // exist yet. A null room leaves RaumLookup as it was.
                            string room = WebServicesConfiguration.ComputerDirectoryServiceClient.getComputerRoom(cItem["Title"].ToString());
                            if (room != null)
                            {
                                SPListItem raumLookup = GetLookUpValue(room, oWeb);
                                if (raumLookup != null)
                                    cItem["RaumLookup"] = new SPFieldLookupValue(raumLookup.ID, raumLookup.Title);
                                else
                                    cItem["RaumLookup"] = null;
                            }

                            // Saves the normalized fields before the remote status call, so they
                            // are kept even if that call fails.
                            cItem.Update();

                            // Only failures of the status query and its update are caught per
                            // computer. An exception earlier in the loop body ends the whole run
                            // and is traced by the outer catch.
                            try
                            {
                                ComputerInfo computerInfo = SetComputerInfo(cItem, ipAdress);
                                var status = clientWebService.ClientWeb(computerInfo);
                                // No client in the report means the list keeps only the values
                                // written above.
                                if (status.Client == null) continue;

                                UpdateComputerListValues(oWeb, cItem, status);
                            }
                            catch (Exception ex)
                            {
                                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                            }
                        }

                        oWeb.AllowUnsafeUpdates = false;

                        oEvent.EnableHandleEventFiring();
                    }
                }
            };

            try
            {
                try
                {
                    SPSecurity.RunWithElevatedPrivileges(prv);
                }
                catch (Exception ex)
                {
                    SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                }
            }
            finally
            {
                clientWebService.Close();
            }
        }

        /// <summary>
        /// An empty user name clears the field. Otherwise EnsureUser looks the login up in the web,
        /// adding it if needed, and the field receives the user's lookup string.
        /// </summary>
        private static void ValidateAndUpdateFieldPeopleValue(SPListItem item, SPWeb web, string fieldName, string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                item[fieldName] = null;
            }
            else
            {
                SPUser spUser = web.EnsureUser(userName);
                SPFieldUserValue spfuv = new SPFieldUserValue(item.Web, spUser.ID, spUser.Name);
                item[fieldName] = spfuv.ToString();
            }
        }

        /// <summary>
        /// Stores the value, or an empty string when it is null or empty, so the field never stays
        /// null.
        /// </summary>
        private static void ValidateAndUpdateFieldStringValue(SPListItem item, string fieldName, string value)
        {
            if (!string.IsNullOrEmpty(value))
                item[fieldName] = value;
            else
                item[fieldName] = string.Empty;
        }

        /// <summary>
        /// Rewrites a field as its string form, with empty string for null. For example, a stored
        /// number 5 becomes the text "5".
        /// </summary>
        private static void ValidateAndUpdateFieldValueFromItem(SPListItem item, string fieldName)
        {
            if (item[fieldName] != null && !string.IsNullOrEmpty(item[fieldName].ToString()))
                item[fieldName] = item[fieldName].ToString();
            else
                item[fieldName] = string.Empty;
        }

        /// <summary>
        /// Copies network data from a status report into the item and saves it. Null IP, MAC or
        /// gateway values are stored as empty strings. A missing logged-on user clears the user
        /// field.
        /// </summary>
        private void UpdateComputerListValues(SPWeb web, SPListItem item, StatusReport statusReport)
        {
            ValidateAndUpdateFieldStringValue(item, obvoTix.Shared.Enums.SPFieldNames.IpAdress, statusReport.Client.IPAddress);
            ValidateAndUpdateFieldStringValue(item, obvoTix.Shared.Enums.SPFieldNames.MacAdress, statusReport.Client.MacAdress);
            ValidateAndUpdateFieldStringValue(item, obvoTix.Shared.Enums.SPFieldNames.StandardGateway, statusReport.Client.DefaultPingGateway);

            if (statusReport.Client.LoggedOnUser == null)
                ValidateAndUpdateFieldPeopleValue(item, web, obvoTix.Shared.Enums.SPFieldNames.User, string.Empty);
            else
                ValidateAndUpdateFieldPeopleValue(item, web, obvoTix.Shared.Enums.SPFieldNames.User, statusReport.Client.LoggedOnUser.Name);

            item.Update();
        }

        /// <summary>
        /// Finds the list by a fixed web-relative URL, unlike ImportNewComputers, which uses a list
        /// name.
        /// </summary>
        private static SPList GetComputerList(SPWeb web)
        {
            return web.GetList(SPSchoolListItemId.Computer);
        }

        /// <summary>
        /// Builds a status query request for one computer, named after the item's title and using
        /// the address just resolved.
        /// </summary>
        private static ComputerInfo SetComputerInfo(SPListItem item, string ipAdress)
        {
            ComputerInfo info = new ComputerInfo();
            info.Name = item.Title;
            info.IPAddress = ipAdress;
            info.ClientAction = ClientActionType.QueryStatus;

            return info;
        }

        /// <summary>
        /// Deletes every list item whose title has no matching computer object in the directory.
        /// The search uses the default search root of the DirectorySearcher. The items are first
        /// copied with ToList, because deleting from the collection while it is being enumerated
        /// would break the loop. A single exception is traced and ends the whole pass.
        /// </summary>
        private void DeleteNonExistentComputers(SPListItemCollection computerListItems)
        {
            try
            {
                foreach (SPListItem item in computerListItems.Cast<SPListItem>().ToList())
                {
                    if (new DirectorySearcher("(&(objectCategory=computer)(cn=" + item["Title"].ToString() + "))").FindOne() == null)
                    {
                        item.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory(Constants.COMPUTER_JOB_TITLE, TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }

        internal string CreateComputerLDAPConnectionString(string sDomainName)
        {
            string sResult = string.Empty;

            string[] ComputerDNArray = sDomainName.Split('.');
            if (ComputerDNArray.Length > 0)
            {
                string modifytranString = "LDAP://OU=Computer,DC=" + ComputerDNArray[0];
                for (int i = 1; i < ComputerDNArray.Length; i++)
                {
                    modifytranString = modifytranString + ",DC=" + ComputerDNArray[i];
                }
                sResult = modifytranString;
            }

            return sResult;
        }

        /// <summary>
        /// Syncs the Computer list with Active Directory. It first deletes entries with no
        /// directory object, then, for each domain in the domain list, searches the Computer OU for
        /// all computer objects and adds those not yet listed. It assigns the site, web and
        /// computerList fields that InsertComputersToList and AddNewComputer read later. Exceptions
        /// are traced and not rethrown.
        /// </summary>
        internal void ImportNewComputers()
        {
            Microsoft.SharePoint.SPSecurity.CodeToRunElevated prv = delegate ()
            {
                using (site = new SPSite(CommonService.GetSchoolUrl()))
                {
                    using (web = site.OpenWeb())
                    {
                        web.AllowUnsafeUpdates = true;

                        computerList = web.Lists[SPSchoolUrlEnums.ComputerListName];
                        domainList = web.Lists[SPSchoolUrlEnums.DomainsListName];

                        // Runs before the import, so computers added below are not checked against
                        // the directory again in this run.
                        DeleteNonExistentComputers(computerList.Items);

                        foreach (SPListItem item in domainList.Items)
                        {
                            string ldapString = CreateComputerLDAPConnectionString(item["Title"].ToString());
                            DirectoryEntry entry = new DirectoryEntry(ldapString);

                            DirectorySearcher Searcher = new DirectorySearcher(entry);
                            Searcher.Filter = ("(objectCategory=computer)");

                            InsertComputersToList(computerList.Items, Searcher.FindAll());
                        }
                        web.AllowUnsafeUpdates = false;
                    }
                }
            };

            try
            {
                SPSecurity.RunWithElevatedPrivileges(prv);
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Shared buffer filled by GetPropertyValues and read right afterwards by
        /// InsertComputersToList and AddNewComputer. Each call clears it first.
        /// </summary>
        ArrayList propValues = new ArrayList();

        /// <summary>
        /// Appends the values of the wanted directory properties to propValues. A property with no
        /// values adds null. A property with several values adds one entry each, so indexes match
        /// wantedProps only when every property has at most one value. objectGUID bytes are stored
        /// as a GUID string, and other values as they come.
        /// </summary>
        void GetPropertyValues(string[] wantedProps, ResultPropertyCollection fields)
        {
            try
            {
                // alle Properties der Elementliste löschen
                propValues.Clear();

                Guid objGuid;

                foreach (string propName in wantedProps)
                {
                    if (fields[propName].Count != 0)
                    {
                        foreach (Object propCollection in fields[propName])
                        {
                            if (propName == "objectGUID")
                            {
                                // Objekt GUID intern in string wandeln
                                objGuid = new Guid((Byte[])propCollection);
                                propValues.Add(objGuid.ToString());
                            }
                            else
                            {
                                // alle anderen Objekteigenschaften direkt übernehmen
                                propValues.Add(propCollection);
                            }
                        }
                    }
                    else
                    {
                        propValues.Add(null);
                    }
                }
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory(Constants.COMPUTER_JOB_TITLE, TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// For each directory result, reads its cn through GetPropertyValues and adds a list item
        /// only if no entry with that title exists. It checks the computerList field, not the
        /// collection passed in. A result without cn puts null at index 0, and ToString on it
        /// throws out of this method.
        /// </summary>
        private void InsertComputersToList(SPListItemCollection spListItemCollection, SearchResultCollection searchResultCollection)
        {
            foreach (SearchResult result in searchResultCollection)
            {
                ResultPropertyCollection fields = result.Properties;

                // Object-Eigenschaften aus AD-Objekt holen          
                string[] wantedProps = new string[] { "cn" };
                GetPropertyValues(wantedProps, fields);

                // Überprüfung ob der Computer in der Liste schon vorhanden ist
                SPListItemCollection resultItemCollection = getComputerItemByTitle(computerList, propValues[0].ToString());
                if ((resultItemCollection.Count == 0))
                {
                    AddNewComputer(computerList, propValues);
                }
            }
        }

        /// <summary>
        /// Returns the items whose Title equals the given name exactly. The name is XML-escaped so
        /// that characters such as &amp; or &lt; keep the CAML query valid. Callers only test
        /// Count.
        /// </summary>
        private SPListItemCollection getComputerItemByTitle(SPList computerList, string sComputerTitle)
        {
            SPQuery computerQuery = new SPQuery();
            computerQuery.Query = "<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>" + System.Security.SecurityElement.Escape(sComputerTitle) + "</Value></Eq></Where>";
            computerQuery.ViewFieldsOnly = true; // Fetch/Load only Name as a field in the SPListItem object and not the entire list item

            SPListItemCollection collListItems = computerList.GetItems(computerQuery);
            return collListItems;
        }

        /// <summary>
        /// Returns the first address DNS reports for the name. Any failure, including an empty
        /// address list, is traced and gives an empty string, which callers treat as "skip".
        /// </summary>
        private string GetComputerIpAdress(string computerName)
        {
            try
            {
                System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(computerName);
                System.Net.IPAddress[] addressList = hostEntry.AddressList;

                return addressList[0].ToString();
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
                return string.Empty;
            }
        }

        /// <summary>
        /// Creates a list item from a directory result, with its title from propValues[0], the DNS
        /// address (empty if unresolved) and the room lookup. Any exception is traced and the
        /// computer is skipped.
        /// </summary>
        private void AddNewComputer(SPList computerList, ArrayList propValues)
        {
            try
            {
                SPListItem newComputer = computerList.Items.Add();
                newComputer["Title"] = propValues[0].ToString();

                string ipAdress = GetComputerIpAdress(propValues[0].ToString());
                newComputer[SPFieldNames.IpAdress] = ipAdress;

                string room = WebServicesConfiguration.ComputerDirectoryServiceClient.getComputerRoom(newComputer["Title"].ToString());
                if (room != null)
                {
                    // Uses the web field set by ImportNewComputers, so this method is only valid
                    // inside that run.
                    SPListItem raumLookup = GetLookUpValue(room, web);
                    if (raumLookup != null)
                        newComputer["RaumLookup"] = new SPFieldLookupValue(raumLookup.ID, raumLookup.Title);
                    else
                        newComputer["RaumLookup"] = null;
                }

                newComputer.Update();
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory(Constants.COMPUTER_JOB_TITLE, TraceSeverity.Unexpected, EventSeverity.Error), TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Finds a room by exact title in the room list, or creates a room with that title and
        /// returns it. Returns null only when the room list does not exist. Exceptions are passed
        /// on to the caller, so a failure here ends the current computer in
        /// ExecuteComputerSynchronization.
        /// </summary>
        private SPListItem GetLookUpValue(string room, SPWeb oWeb)
        {
            try
            {
                SPListItem raumLookup = null;
                SPList classRoomList = oWeb.Lists.TryGetList(SPSchoolUrlEnums.RaumeListName);

                if (classRoomList != null)
                {
                    SPQuery oQuery = new SPQuery();
                    oQuery.Query = @"<Where>
                                    <Eq>
                                        <FieldRef Name='Title' />
                                        <Value Type='Text'>" + System.Security.SecurityElement.Escape(room) + @"</Value>
                                    </Eq>
                                </Where>";
                    SPListItemCollection collListItems = classRoomList.GetItems(oQuery);

                    // When several rooms share the title, the first one returned by the query is
                    // used.
                    if (collListItems.Count > 0)
                    {
                        raumLookup = collListItems[0];
                    }
                    else
                    {
                        // Room doesn't exists - create the one
                        SPListItem room2 = collListItems.Add();
                        // The new room gets only a title, taken unescaped from the directory
                        // service.
                        room2["Title"] = room;
                        room2.Update();

                        return room2;
                    }
                }
                return raumLookup;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
