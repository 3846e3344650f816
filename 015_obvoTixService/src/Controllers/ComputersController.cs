/*
 * Serves the computer list from a SharePoint list over HTTP GET. Get delegates to
 * LoadFromSharePoint, which opens a SharePointController for the whole read and maps each list
 * item to a Computer model. Optional columns are copied only when they hold a value. User claims
 * are reduced to a bare account name, and the room lookup field is split into its name and id. An
 * item that fails to map is logged and left out, and the rest of the list is still returned.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.Web.Http;
using obvoTix.Service.Controllers.SharePoint;
using obvoTix.Service.Helper;
using obvoTix.Service.Models;

namespace obvoTix.Service.Controllers
{
    public class ComputersController : ApiController
    {
        public static string ComputerCacheKey = "obvoTixComputerCacheKey";

        // GET: api/Computers
        public List<Computer> Get()
        {
            return LoadFromSharePoint();
        }

        private static List<Computer> LoadFromSharePoint()
        {
            // The claim manager is fetched once, before the loop, and reused to decode the user
            // claim of every item.
            Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager mgr = Microsoft.SharePoint.Administration.Claims.SPClaimProviderManager.Local;
            List<Computer> computers = new List<Computer>();
            // The using block disposes the controller at its end, so all item fields must be read
            // inside it.
            using (SharePointController spController = new SharePointController())
            {
                // Every item in the list is read by path, with no filter, so the result holds one
                // entry per list item that maps without error.
                Microsoft.SharePoint.SPListItemCollection items = spController.Web.GetList("/schulkonsole/Lists/Computer").Items;
                foreach (Microsoft.SharePoint.SPListItem item in items)
                {
                    // A failure here only drops this one item; the catch below logs its title and
                    // the loop goes on with the next item.
                    try
                    {
                        Computer computer = new Computer();
                        computer.ID = item.ID;
                        computer.Name = item.Title.ToString();
                        // Each column is copied only when present, so a missing value leaves the
                        // model property at its default.
                        if (item["IpAdresse"] != null) { computer.IP = item["IpAdresse"].ToString(); }
                        if (item["MACAdresse"] != null) { computer.MAC = item["MACAdresse"].ToString(); }
                        if (item["Internetsperre"] != null) { computer.InternetLock = Convert.ToBoolean(item["Internetsperre"]); }
                        if (item["Benutzersperre"] != null) { computer.ComputerLock = Convert.ToBoolean(item["Benutzersperre"]); }
                        if (item["Benutzer"] != null)
                        {
                            // The raw stored field value is parsed into a user value bound to the
                            // same web, so its User can be resolved.
                            Microsoft.SharePoint.SPFieldUserValue fieldUser = new Microsoft.SharePoint.SPFieldUserValue(spController.Web, item["Benutzer"].ToString());
                            try
                            {
                                if (fieldUser != null)
                                {
                                    if (fieldUser.User != null)
                                    {
                                        string domain = (mgr.DecodeClaim(fieldUser.User.LoginName)).Value;
                                        domain = System.Text.RegularExpressions.Regex.Replace(domain, @".*\\(.*)", "$1");
                                        computer.User = domain;
                                    }
                                    else
                                    {
                                        // When the user cannot be resolved to an account, the
                                        // stored display value is used instead and gets the same
                                        // prefix stripping.
                                        string domain = fieldUser.LookupValue;
                                        domain = System.Text.RegularExpressions.Regex.Replace(domain, @".*\\(.*)", "$1");
                                        computer.User = domain;
                                    }
                                }
                                else
                                {
                                    computer.User = "";
                                }
                            }
                            catch
                            {
                                // A user that fails to load does not drop the computer; it is
                                // logged as a warning and gets an empty user name.
                                LogService.WriteWarning("Could not load username for computer " + computer.Name + "!");
                                computer.User = "";
                            }
                        }
                        if (item["RaumLookup"] != null)
                        {
                            // A lookup value such as "3;#Room A" gives the room name "Room A" here
                            // and the id 3 on the next line.
                            computer.Room = new Microsoft.SharePoint.SPFieldLookupValue(item["RaumLookup"].ToString()).LookupValue;
                            computer.RoomId = new Microsoft.SharePoint.SPFieldLookupValue(item["RaumLookup"].ToString()).LookupId;
                        }
                        computers.Add(computer);
                    }
                    catch
                    {
                        LogService.WriteError("Could not load computer " + item.Title.ToString() + "!");
                    }
                }
            }
            return computers;
        }

        // GET: api/Computers/5
        public string Get(int id)
        {
            return "value";
        }

        // POST: api/Computers
        public void Post([FromBody]string value)
        {
        }

        // PUT: api/Computers/5
        public void Put(int id, [FromBody]string value)
        {
        }

        // DELETE: api/Computers/5
        public void Delete(int id)
        {
        }
    }
}
