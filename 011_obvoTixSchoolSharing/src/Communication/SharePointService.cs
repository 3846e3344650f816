/*
 * Copies SharePoint items and folders out of one web into recipients' personal sites, into an exam
 * site's document libraries, or from personal sites back into a collecting library, doing
 * cross-site work under elevated privileges. Each constructor picks a mode (sharing with users and
 * groups, exam with a resolved exam URL, or collect), loads the chosen items from the source list
 * and builds a timestamped folder name from the current user's login. For sharing, ProcessSharing
 * looks up each recipient's personal site, creates that folder there and copies into it, and
 * RegisterTransfer records the recipients and folder name in "Verteilte Dokumente".
 * ProcessCollecting later reads such records and pulls each recipient's copy back into
 * "Eingesammelte Dokumente", deleting both the copies and the record. The fields newFolder,
 * _targetFolder and _collectMode are shared by all steps and change where copies land, so the mode
 * and the order of calls matter.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Web;
using System.IO;
using Microsoft.SharePoint.Administration.Claims;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.School.Sharing.Configuration;
using obvoTix.School.Sharing.Objects;

namespace obvoTix.School.Sharing.Communication
{
    /// <summary>
    /// One instance serves one operation: the constructor used fixes the mode, and the public
    /// Process, Transfer and Register methods act on the items loaded at construction.
    /// </summary>
    internal class SharePointService
    {
        /// <summary>
        /// Set only by the exam constructor and left at 0 in the other modes.
        /// </summary>
        int _examId = 0;
        private SPWeb _web;
        private SPList _sourceList;
        string MySitePath = string.Empty;
        /// <summary>
        /// Name of the folder created at each destination, first set by every constructor as
        /// login-ddMMyyyy-HHmmss; CollectFiles overwrites it once per collected user.
        /// </summary>
        string newFolder = "";
        string _SharingTitle = "";
        /// <summary>
        /// Stays empty in sharing and exam mode, so copies go straight to listName/newFolder;
        /// ProcessCollecting sets it from a record's "Ordner" value before collecting.
        /// </summary>
        string _targetFolder = "";
        /// <summary>
        /// True only when the collect constructor is used; CopyFolderToAnotherSiteCollection then
        /// names the created folder after newFolder instead of the source folder.
        /// </summary>
        bool _collectMode = false;
        /// <summary>
        /// Resolved once at construction by getExamURL and opened again by TransferExamFiles.
        /// </summary>
        string _examUrl = "";
        /// <summary>
        /// Captured once per instance, so the sharing folder name and the "Datum" value written by
        /// RegisterTransfer come from the same moment.
        /// </summary>
        DateTime startDate = DateTime.Now;

        /// <summary>
        /// Filled by the constructors in the order of the given ids; every processing method
        /// iterates this list.
        /// </summary>
        private List<SPListItem> _items = new List<SPListItem>();
        /// <summary>
        /// Replaced by the caller's lists in sharing mode; the other constructors leave both lists
        /// empty, so ProcessSharing and RegisterTransfer then do nothing for recipients.
        /// </summary>
        private List<SPUser> _Users = new List<SPUser>();
        private List<ShareGroup> _Groups = new List<ShareGroup>();
        /// <summary>
        /// Field initializers run before the constructor body, so this client is already set when
        /// the exam constructor calls getExamURL.
        /// </summary>
        CommonServiceClient CommonService = WebServicesConfiguration.CommonService;
    
        /// <summary>
        /// share files
        /// </summary>
        /// <param name="web"></param>
        /// <param name="SharingTitle"></param>
        /// <param name="listId"></param>
        /// <param name="itemIdArray"></param>
        /// <param name="Users"></param>
        /// <param name="Groups"></param>
        internal SharePointService(SPWeb web, string SharingTitle, string listId, string[] itemIdArray, List<SPUser> Users, List<ShareGroup> Groups)
        {
            _SharingTitle = SharingTitle;
            _Users = Users;
            _Groups = Groups;
            _web = web;
     
            // new Guid throws FormatException when listId is not in GUID form, which aborts
            // construction before any item is read.
            _sourceList = _web.Lists.GetList(new Guid(listId), true);
            // Takes the login after the first backslash, lowercases it and appends the start time;
            // for a login "SCHOOL\Ab" the name is "ab-" followed by the ddMMyyyy-HHmmss stamp.
            newFolder = RemoveDomain(web.CurrentUser.LoginName).ToLower() + "-" + startDate.ToString("ddMMyyyy-HHmmss");

            foreach (string a in itemIdArray)
            {
                // Convert.ToInt32 throws for a non-numeric id, and any failure here aborts the
                // constructor, so the items list is either complete or the instance is never
                // created.
                SPListItem item = _sourceList.GetItemById(Convert.ToInt32(a));
                _items.Add(item);
            }
        }
        /// <summary>
        /// exam
        /// </summary>
        /// <param name="web"></param>
        /// <param name="listId"></param>
        /// <param name="itemIdArray"></param>
        /// <param name="ExamId"></param>
        internal SharePointService(SPWeb web, string listId, string[] itemIdArray,int ExamId)
        {
            // getExamURL does not touch _web, so it may run before _web is assigned.
            _examId = ExamId;
            _examUrl = getExamURL(ExamId);
            _web = web;
     
            _sourceList = _web.Lists.GetList(new Guid(listId), true);
            newFolder = RemoveDomain(web.CurrentUser.LoginName).ToLower() + "-" + startDate.ToString("ddMMyyyy-HHmmss");
           
            foreach (string a in itemIdArray)
            {
                SPListItem item = _sourceList.GetItemById(Convert.ToInt32(a));
                _items.Add(item);
            }
        }
        /// <summary>
        /// collect files
        /// </summary>
        /// <param name="web"></param>
        /// <param name="listId"></param>
        /// <param name="itemIdArray"></param>
        internal SharePointService(SPWeb web, string listId, string[] itemIdArray)
        {
            // Only this flag tells the collect constructor apart from the others; it changes the
            // folder layout used by CopyFolderToAnotherSiteCollection.
            _collectMode = true;
            _web = web;
     
            _sourceList = _web.Lists.GetList(new Guid(listId), true);
            newFolder = RemoveDomain(web.CurrentUser.LoginName).ToLower() + "-" + startDate.ToString("ddMMyyyy-HHmmss");
        
            foreach (string a in itemIdArray)
            {
                SPListItem item = _sourceList.GetItemById(Convert.ToInt32(a));
                _items.Add(item);
            }
        }

        private string RemoveDomain(string AccountName)
        {
            try
            {
                AccountName = AccountName.Substring(AccountName.IndexOf('\\') + 1, AccountName.Length - AccountName.IndexOf('\\') - 1);
                return AccountName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private bool CheckFolderExists(string folderName)
        {
            // GetFolder returns a folder object whether or not the path exists, so Exists is what
            // decides; the path is relative to _web and callers encode the space as %20.
            SPFolder targetFolder = _web.GetFolder(folderName);
            return targetFolder.Exists;
        }

        /// <summary>
        /// Handles direct users first and then every member of every group. The sharing user and
        /// recipients with no personal site path are skipped. For each remaining recipient a fresh
        /// newFolder is created in their "Ausgeteilte Dokumente" before copying. A failure on one
        /// item is caught, so the remaining items and recipients are still processed.
        /// </summary>
        public void ProcessSharing()
        {
            foreach (SPUser a in _Users)
            {
                if (a == SPContext.Current.Web.CurrentUser)
                {
                    continue;
                }

                // Empty when the account is in neither the student nor the teacher list of the
                // configuration site; such a recipient gets nothing.
                string Url = GetMySitePath(a.LoginName);
                if (Url == string.Empty)
                {
                    continue;
                }
                // Creates the timestamped folder on the recipient's site and returns its URL
                // ending in "/", so an item name can be appended directly.
                string targetPath = GetTargetPath(Url);

                foreach (SPListItem item in _items)
                {
                    // Items whose content type derives directly from Folder are copied as a whole
                    // tree; all other items are copied as single files with CopyTo.
                    if (item.ContentTypeId.Parent == SPBuiltInContentTypeId.Folder)
                    {
                        try
                        {
                            // With _targetFolder empty and subFolder false, the tree lands in
                            // "Ausgeteilte Dokumente"/newFolder/<folder name> on the recipient's
                            // site.
                            CopyFolderToAnotherSiteCollection(_web.Url, Url, "Ausgeteilte Dokumente", item.Folder.Url, item.Folder.Name, false, "", false);
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else
                    {
                        // Allows the write during the current request; it is reset right after the
                        // copy, whether or not the copy threw.
                        _web.AllowUnsafeUpdates = true;
                        try
                        {
                            item.CopyTo(targetPath + item.Name);
                        }
                        catch (Exception ex)
                        {

                        }
                        _web.AllowUnsafeUpdates = false;
                    }
                }
            }

            // Group members get the same handling as direct users; someone who is both listed
            // directly and in a group is processed once per occurrence.
            foreach (ShareGroup g in _Groups)
            {
                foreach (SPUser user in g.Users)
                {
                    if (user == SPContext.Current.Web.CurrentUser)
                    {
                        continue;
                    }

                    string path = GetMySitePath(user.LoginName);

                    if (path != string.Empty)
                    {
                        string targetPath = GetTargetPath(path);

                        foreach (SPListItem item in _items)
                        {
                            if (item.ContentTypeId.Parent == SPBuiltInContentTypeId.Folder)
                            {
                                try
                                {
                                    CopyFolderToAnotherSiteCollection(_web.Url, path, "Ausgeteilte Dokumente", item.Folder.Url, item.Folder.Name, false, "", false);
                                }
                                catch {

                                }
                            }
                            else
                            {
                                _web.AllowUnsafeUpdates = true;
                                try
                                {
                                    item.CopyTo(targetPath + item.Name);
                                }
                                catch
                                {

                                }
                                _web.AllowUnsafeUpdates = false;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each item is a distribution record holding the recipients in "Ausgeteilt an" and the
        /// distributed folder name in "Ordner", as written by RegisterTransfer, so both fields must
        /// be set.
        /// </summary>
        public void ProcessCollecting()
        {
            foreach (SPListItem item in _items)
            {
                List<SPUser> _userCollection = new List<SPUser>();

                SPFieldUserValueCollection userCollection = (SPFieldUserValueCollection)item["Ausgeteilt an"];
                
                // Must be set before CollectFiles, which reads _targetFolder both as the source
                // folder on each personal site and as the destination folder here.
                _targetFolder = item["Ordner"].ToString();
              
                // Makes sure "Eingesammelte Dokumente"/<Ordner> exists, because CollectFiles adds
                // one subfolder per user directly beneath it.
                if (!CheckFolderExists("Eingesammelte%20Dokumente/" + _targetFolder))
                {
                    SPListItem targetItem = _web.Lists["Eingesammelte Dokumente"].Items.Add(string.Empty, SPFileSystemObjectType.Folder , _targetFolder);
                    targetItem.Web.AllowUnsafeUpdates = true;
                    targetItem.Update();
                    targetItem.Web.AllowUnsafeUpdates = false;
                }

                foreach (SPFieldUserValue user in userCollection)
                {
                    _userCollection.Add(user.User);
                }

                // CollectFiles rethrows any failure, so an error for one user stops collecting and
                // leaves this record undeleted.
                CollectFiles(_userCollection);

                _web.AllowUnsafeUpdates = true;
                // Removing the record is the last step and runs only after every user's files were
                // copied back.
                item.Delete();
                _web.AllowUnsafeUpdates = false;
            }
        }
        /// <summary>
        /// Under elevated privileges, copies every loaded item into each visible document library
        /// of the exam site except "Formatbibliothek" and the site assets library, so each item is
        /// written once per matching library. Any exception is passed on to the caller.
        /// </summary>
        public void TransferExamFiles()
        {
            try
            {

                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite siteAdministration = new SPSite(_examUrl))
                    {
                        siteAdministration.AllowUnsafeUpdates = true;
                        using (SPWeb webAdministration = siteAdministration.OpenWeb())
                        {
                            webAdministration.AllowUnsafeUpdates = true;
                            _web.AllowUnsafeUpdates = true;

                            SPListCollection lists = webAdministration.GetListsOfType(SPBaseType.DocumentLibrary);

                            foreach (SPDocumentLibrary item in lists)
                            {
                                if (!item.Hidden && item.Title != "Formatbibliothek" && !item.IsSiteAssetsLibrary) {
                                    foreach (SPListItem listItem in _items)
                                    {
                                        if (listItem.ContentTypeId.Parent == SPBuiltInContentTypeId.Folder)
                                        {
                                            // With _collectMode false and _targetFolder empty, the
                                            // folder goes below the library root as
                                            // <root>/newFolder/<folder name>.
                                            CopyFolderToAnotherSiteCollection(_web.Url, webAdministration.Url, item.RootFolder.Url, listItem.Folder.Url, listItem.Folder.Name, false, "", false);   
                                        }
                                        else
                                        {
                                            byte[] content = listItem.File.OpenBinary();
                                            // Builds an absolute destination URL from the exam
                                            // web, the library root folder and the item name.
                                            listItem.CopyTo(webAdministration.Url + "/" + item.RootFolder.Url + "/" + listItem.Name);
                                        }
                                    }

                                }

                            }

                            _web.AllowUnsafeUpdates = false;
                            webAdministration.AllowUnsafeUpdates = false;
                        }
                        siteAdministration.AllowUnsafeUpdates = false;
                    }
                });
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// For each recipient, resolves the personal site, renames newFolder for that user and
        /// moves "Ausgeteilte Dokumente"/&lt;_targetFolder&gt; from the personal site into
        /// "Eingesammelte Dokumente"/&lt;_targetFolder&gt;/&lt;newFolder&gt; in _web, deleting the
        /// source folder afterwards.
        /// </summary>
        private void CollectFiles(List<SPUser> userCollection)
        {
            try
            {
                SPClaimProviderManager mgr = SPClaimProviderManager.Local;
                string AccountName = "";
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {

                    foreach (SPUser user in userCollection)
                    {
                        if (mgr != null)
                        {
                            // Turns a claims login into its plain account value; if no claim
                            // provider manager is available, AccountName keeps the value from the
                            // previous user, starting as empty.
                            AccountName = mgr.DecodeClaim(user.LoginName).Value;
                            AccountName = System.Text.RegularExpressions.Regex.Replace(AccountName, @".*\\(.*)", "$1");
                        }
                        string path = GetMySitePath(user.LoginName);

                        _web.AllowUnsafeUpdates = true;

                        // Numbers are joined without padding, so hour 9, minute 7 and second 4
                        // give "974" in the time part; the same start time is used for every user,
                        // so only the account name makes the folders differ.
                        newFolder = AccountName + "-" + startDate.Day + startDate.Month + startDate.Year + "-" + startDate.Hour + startDate.Minute + startDate.Second;

                        // The collecting flag makes the copy delete the source folder on the
                        // personal site once the whole tree has been copied.
                        CopyFolderToAnotherSiteCollection(path, _web.Url, "Eingesammelte Dokumente", "Ausgeteilte Dokumente/" + _targetFolder, _targetFolder, false, "", true);

                        _web.AllowUnsafeUpdates = false;
                    }
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Under elevated privileges, opens the site named by the "ExamUrl" setting, reads item
        /// ExamID from "Klassenarbeiten" and returns the address part of its URL field value. A
        /// missing item or empty field throws before url is set.
        /// </summary>
        private string getExamURL(int ExamID)
        {

            string url = "";
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite sitading = new SPSite(CommonService.GetSettingItem("ExamUrl").ToString()))
                {
                    using (SPWeb webading = sitading.OpenWeb())
                    {
                        SPList examList = webading.Lists["Klassenarbeiten"];
                        SPListItem examItem = examList.GetItemById(ExamID);
                        object activeURL = examItem[SPBuiltInFieldId.URL];
                        // The stored URL value holds the address and a description;
                        // SPFieldUrlValue splits them so only the address is returned.
                        SPFieldUrlValue urlActiveValue = new SPFieldUrlValue(activeURL.ToString());
                        url = urlActiveValue.Url.ToString();
                    }
                }
            });
            return url;
        }
        /// <summary>
        /// read mysite path
        /// </summary>
        /// <param name="AccountName"></param>
        /// <returns></returns>
        private string GetMySitePath(string AccountName)
        {
            string MySitePath = "";

            SPClaimProviderManager mgr = SPClaimProviderManager.Local;
            string myName = string.Empty;
            if (mgr != null)
            {
                AccountName = mgr.DecodeClaim(AccountName).Value;
                AccountName = System.Text.RegularExpressions.Regex.Replace(AccountName, @".*\\(.*)", "$1");
            }
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {

                SPSite configwebsite = new SPSite(obvoTix.School.Sharing.Objects.Constants.SchoolConsoleUrl);
                SPWeb configweb = configwebsite.OpenWeb();

                // GetListByUrl finds the list whose root folder URL ends with the given suffix;
                // the string round trip yields the same GUID it returned.
                Guid UsernamesList = new Guid(GetListByUrl(configweb, obvoTix.School.Sharing.Objects.Constants.Student).ToString().ToUpper());
                SPList Usernames = configweb.Lists.GetList(UsernamesList, true);

                foreach (SPListItem item in Usernames.Items)
                {
                    // Every row is visited even after a match, so when an account appears twice
                    // the later row wins.
                    if ((item.GetFormattedValue("Benutzername").ToLower() != AccountName.ToLower()))
                    {
                        continue;
                    }
                    MySitePath = item.GetFormattedValue(obvoTix.School.Sharing.Objects.Constants.NetworkShare);
                }
                // The teacher list is searched only when no student row matched.
                if (MySitePath == string.Empty)
                {
                    Guid UsernamesList2 = new Guid(GetListByUrl(configweb, obvoTix.School.Sharing.Objects.Constants.Teacher).ToString().ToUpper());
                    SPList Usernames2 = configweb.Lists.GetList(UsernamesList2, true);
                    foreach (SPListItem item in Usernames2.Items)
                    {
                        if ((item.GetFormattedValue("Benutzername").ToLower() != AccountName.ToLower()))
                        {
                            continue;
                        }
                        MySitePath = item.GetFormattedValue(obvoTix.School.Sharing.Objects.Constants.NetworkShare);
                    }
                }
                configweb.Dispose();
                configwebsite.Dispose();
            });

            return MySitePath;
        }

        private string GetFilesystemPath(FilesystemType type)
        {

            return null;
        }

        /// <summary>
        /// Under elevated privileges, adds folder newFolder to the "Ausgeteilte Dokumente" list of
        /// the given site, then returns the folder URL with the space encoded and a trailing slash.
        /// Example: for site &lt;site&gt; the result is
        /// &lt;site&gt;/Ausgeteilte%20Dokumente/&lt;newFolder&gt;/.
        /// </summary>
        private string GetTargetPath(string MySite)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                SPSite configwebsite = new SPSite(MySite);
                SPWeb configweb = configwebsite.OpenWeb();

                configweb.AllowUnsafeUpdates = true;

                SPListItem item = configweb.Lists["Ausgeteilte Dokumente"].Items.Add(string.Empty, SPFileSystemObjectType.Folder,newFolder);
                item.Update();

                configweb.AllowUnsafeUpdates = false;
                configweb.Dispose();
                configwebsite.Dispose();
            });
            return MySite + "/" + "Ausgeteilte%20Dokumente" + "/" + newFolder + "/";
        }

        /// <summary>
        /// copy a folder to filesystem
        /// </summary>
        /// <param name="SPSourceUrl"></param>
        /// <param name="FilesystemUrl"></param>
        /// <param name="subFolder"></param>
        private void CopyFolderToFileshare(string SPSourceUrl, string FilesystemUrl, bool subFolder)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite source = new SPSite(SPSourceUrl))
                {
                    using (SPWeb sourceWeb = source.OpenWeb())
                    {
                        SPFolder srcFolder = sourceWeb.GetFolder(SPSourceUrl);
                        foreach (SPFile file in srcFolder.Files)
                        {
                            System.IO.File.WriteAllBytes(FilesystemUrl, file.OpenBinary());
                        }
                        foreach (SPFolder folder in srcFolder.SubFolders)
                        {
                            CopyFolderToFileshare(SPSourceUrl, FilesystemUrl + "\\" + folder.Name, true);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Copy a folder to another SPSite
        /// </summary>
        /// <param name="sourceUrl"></param>
        /// <param name="destinationUrl"></param>
        /// <param name="listName"></param>
        /// <param name="folderUrl"></param>
        /// <param name="folderName"></param>
        /// <param name="subFolder"></param>
        /// <param name="parentFolder"></param>
        /// <param name="collecting"></param>
        private void CopyFolderToAnotherSiteCollection(string sourceUrl, string destinationUrl, string listName, string folderUrl, string folderName, bool subFolder, string parentFolder,bool collecting)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                string sourceFolder = folderUrl.Substring(folderUrl.IndexOf("/") + 1);
                using (SPSite source = new SPSite(sourceUrl))
                {
                    using (SPWeb sourceWeb = source.OpenWeb())
                    {
                        SPFolder srcFolder = sourceWeb.GetFolder(folderUrl);
                        using (SPSite destination = new SPSite(destinationUrl))
                        {
                            using (SPWeb destinationWeb = destination.OpenWeb())
                            {
                                destinationWeb.AllowUnsafeUpdates = true;
                                string target ="";
                                string firstTarget = "";
                                if (!_collectMode)
                                {
                                    if (!subFolder)
                                    {
                                        // Sharing and exam layout: the top level goes to
                                        // listName/newFolder, or listName/_targetFolder/newFolder
                                        // when a target folder is set, and the created subfolder
                                        // keeps the source folder's name.
                                        if (_targetFolder == "")
                                            target = listName + "/" + newFolder;
                                        else
                                            target = listName + "/" + _targetFolder + "/" + newFolder;
                                    }
                                    else
                                    {
                                        target = parentFolder;
                                    }
                                }
                                else
                                {
                                    if (!subFolder)
                                    {
                                        // Collect layout: the destination is listName/<source
                                        // folder name> and the created subfolder is named
                                        // newFolder, giving one folder per collected user.
                                        target = listName + "/" + folderName;
                                        firstTarget = target;
                                        folderName = newFolder;
                                    }
                                    else
                                    {
                                        target = parentFolder;
                                    }
                                }
                                SPFolder destFolder = destinationWeb.GetFolder(target);
                                // The destination folder must already exist; the callers create it
                                // beforehand through GetTargetPath or ProcessCollecting.
                                SPFolder newSubFolder = destFolder.SubFolders.Add(folderName);
                                // files
                                foreach (SPFile file in srcFolder.Files)
                                {
                                    // Swaps the source folder prefix of the file URL for the new
                                    // location; for file "Docs/A/x.docx" with folderUrl "Docs/A"
                                    // the result is target + "/" + folderName + "/x.docx".
                                    string s = file.Url.Replace(folderUrl, target + "/" + folderName);
                                    destFolder.Files.Add(s, file.OpenBinary());
                                }
                                //subfolders
                                foreach (SPFolder folder in srcFolder.SubFolders)
                                {
                                    if (parentFolder != "") folderName = parentFolder + "/" + folderName;
                                    // Recursion passes the same source and destination sites, so
                                    // the whole tree stays within one pair of site collections.
                                    CopyFolderToAnotherSiteCollection(sourceUrl, destinationUrl, listName, folder.Url, folder.Name, true, newSubFolder.Url,collecting);
                                }
                                destinationWeb.AllowUnsafeUpdates = false;
                            }
                        }
                        // delete folder 
                        if (collecting)
                        {
                            // The source folder is deleted only after the destination objects are
                            // disposed and every file and subfolder has been copied.
                            sourceWeb.AllowUnsafeUpdates = true;
                            if (!subFolder)
                                srcFolder.Delete();
                            sourceWeb.AllowUnsafeUpdates = false;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Writes one record to "Verteilte Dokumente" with the title, the start time, the
        /// recipients and newFolder: exactly the values ProcessCollecting later reads back as
        /// "Ausgeteilt an" and "Ordner". Recipients follow the same order and skipping as
        /// ProcessSharing, and a user listed more than once appears more than once.
        /// </summary>
        public void RegisterTransfer()
        {
            _web.AllowUnsafeUpdates = true;

            SPList targetList = _web.Lists["Verteilte Dokumente"];
            SPListItemCollection items = targetList.Items;
            SPFieldUserValueCollection userCollection = new SPFieldUserValueCollection();

            SPListItem listItem = items.Add();
            listItem[Constants.Title] = _SharingTitle;

            foreach (SPUser a in _Users)
            {
                if (a == SPContext.Current.Web.CurrentUser )
                {
                    continue;
                }
                // Builds each user value from the user's ID and login against _web, so the stored
                // recipients resolve within this web.
                SPFieldUserValue UserValue = new SPFieldUserValue(_web, a.ID, a.LoginName);
                userCollection.Add(UserValue);
            }

            foreach (ShareGroup g in _Groups)
            {
                foreach (SPUser a in g.Users)
                {
                    if (a == SPContext.Current.Web.CurrentUser)
                    {
                        continue;
                    }
                    SPFieldUserValue UserValue = new SPFieldUserValue(_web, a.ID, a.LoginName);
                    userCollection.Add(UserValue);
                }
            }

            listItem["Datum"] = startDate;
            // The collection is stored in its string form, which the cast in ProcessCollecting
            // reads back as a user value collection.
            listItem["Ausgeteilt an"] = userCollection.ToString();
            listItem["Ordner"] = newFolder;

            listItem.Update();

            _web.AllowUnsafeUpdates = false;
        }

        /// <summary>
        /// Returns the GUID of a list.
        /// </summary>
        /// <param name="web"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        internal static Guid GetListByUrl(SPWeb web, string url)
        {
            //get the url in the correct format     
            url = url.ToLower();

            //loop through all the lists     
            foreach (SPList list in web.Lists)
                if (list.RootFolder.Url.ToLower().EndsWith(url))
                    return list.ID;
            //none found     
            return Guid.Empty;
        }
    }

    /// <summary>
    /// Used only as the parameter type of GetFilesystemPath.
    /// </summary>
    enum FilesystemType
    {
        Student = 0,
        Teacher = 1,
        Class = 2,
        Exam = 3
    }
}
