/*
 * Lists rooms from SharePoint and keeps them in a shared cache under a fixed key with a one-day
 * expiry. Each repository construction asks CacheManager for that entry and passes
 * LoadFromSharePoint as the loader. The loader reads the Raeume list of the school site and maps
 * each item to its ID, title and BSA flag.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace obvoTix.DirectoryService.Common
{
    public class Room
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public bool BSA { get; set; }
    }

    /// <summary>
    /// Die SharePoint-Liste mit den Räumen einlesen
    /// </summary>
    public class RoomRepository
    {
        public static string RoomsCacheKey = "obvoTixRoomsCacheKey";
        private List<Room> _cacheRooms;

        public RoomRepository()
        {
            _cacheRooms = CacheManager<List<Room>>.Get(RoomsCacheKey, LoadFromSharePoint, DateTime.UtcNow.AddDays(1));
        }

        public List<Room> CacheRooms
        {
            get
            {
                return _cacheRooms;
            }
        }

        #region helper
        private static List<Room> LoadFromSharePoint()
        {
            Log.WriteInformation("Loading rooms to cache... (Cache expires in 1 day)");
            List<Room> newCacheEntry = new List<Room>();

            // Request school id
            using (SPSite site = new SPSite(new Services.CommonService().GetSchoolUrl()))
            using (SPWeb web = site.OpenWeb())
            {
                SPList list = web.GetList("/schulkonsole/Lists/Raeume");

                foreach (SPListItem item in list.Items)
                {
                    Room room = new Room();

                    room.ID = item.ID;
                    room.Name = item.Title.ToString();
                    // Every item must hold a boolean in BSA; the cast throws on an empty field,
                    // and then no rooms are loaded.
                    room.BSA = (bool)item["BSA"];

                    newCacheEntry.Add(room);
                }
            }
            return newCacheEntry;
        }
        #endregion
    }
}
