using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using Microsoft.SharePoint;

namespace obvoTix.School.Event.Helper
{
    /// <summary>
    /// Eine Klasse in der viele Hilfsmethoden sind um SharePoint Objekte zu handeln.
    /// </summary>
    class SPValueHelper
    {
        /// <summary>
        /// Hiermit bekommt man ggf. einen Wert aus dem Item, NUR wenn im Properties das NewItem vorhanden ist.
        /// auch gibt es Werte die im nachgeladenen, aktuellen Item vorhanden sind
        /// </summary>
        /// <param name="listItem"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        internal List<string> GetCollectionLookUpValues(SPItemEventDataCollection listItem, string fieldName)
        {
            // Multi-lookup text has the form id;#value;#id;#value. Only the display values are
            // kept and the ids are dropped, e.g. 1;#5a;#2;#5b gives [5a, 5b].
            var returnValues = new List<string>();

            // The as-cast gives null instead of throwing when the stored value is not a string.
            var field = new SPFieldLookupValueCollection(listItem[fieldName] as string);

            foreach (var spFieldLookupValue in field)
                returnValues.Add(spFieldLookupValue.LookupValue);
            return returnValues;
        }

        /// <summary>
        /// Gibt die LookUp Values als string List zurueck
        /// </summary>
        /// <param name="listItem"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        internal List<string> GetItemLookUpValues(SPListItem listItem, string fieldName)
        {
            var returnValues = new List<string>();
            // A null field value throws NullReferenceException at ToString, unlike the as-cast in
            // the event-data overload above.
            var field = new SPFieldLookupValueCollection((listItem[fieldName]).ToString());

            foreach (var spFieldLookupValue in field)
                returnValues.Add(spFieldLookupValue.LookupValue);
            return returnValues;
        }

        /// <summary>
        /// Liefert den Wert des Namens entweder aus dem AfterProperties wenn vorhanden, wenn aber leer (z.B. beim Löschen) wird der übergebene default Wert returned.
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="fieldName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        internal string GetItemName(SPItemEventProperties properties, string fieldName, string defaultValue)
        {
            // Returns defaultValue when the field is missing from AfterProperties or is empty, as
            // happens on delete.
            if (properties.AfterProperties[fieldName] != null && !string.IsNullOrEmpty(properties.AfterProperties[fieldName].ToString()))
                return properties.AfterProperties[fieldName].ToString();
            return defaultValue;
        }

        internal string GetListId(SPItemEventProperties properties)
        {
            // Upper-cased because the receivers compare it with the upper-cased GetListByUrl GUID
            // string, while Guid.ToString yields lower case.
            return properties.ListId.ToString().ToUpper();
        }

        internal string GetListItemDataFieldValue(SPItemEventDataCollection listItem, string fieldName)
        {
            var returnValue = string.Empty;
            // A null entry throws at ToString; an empty one yields string.Empty.
            if (!String.IsNullOrEmpty((listItem[fieldName]).ToString()))
                returnValue = (listItem[fieldName]).ToString();
            return returnValue;
        }

        /// <summary>
        /// Gibt einen String des Item Values zurueck
        /// </summary>
        /// <param name="listItem"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        internal string GetListItemFieldValue(SPListItem listItem, string fieldName)
        {          
                // Gives the field's formatted display text, not the raw stored value.
                return listItem.GetFormattedValue(fieldName);          
        }

        /// <summary>
        /// Gibt die LookUpId des Item als int zurueck
        /// </summary>
        /// <param name="listItem"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        internal int GetLookUpId(SPListItem listItem, string fieldName)
        {
            // A single lookup value is stored as id;#value, e.g. 12;#Name gives LookupId 12.
            var lv = new SPFieldLookupValue(listItem[fieldName] as string);
            return lv.LookupId;
        }

        /// <summary>
        /// Gibt die LookUpValue des Item als string zurueck
        /// </summary>
        /// <param name="listItem"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        internal string GetLookUpValue(SPListItem listItem, string fieldName)
        {
            
           // For 12;#Name this returns Name.
           var lv = new SPFieldLookupValue(((listItem[fieldName])).ToString());
            return lv.LookupValue;
        }

        /// <summary>
        /// Gibt die LookUpValue des Item als string zurueck
        /// </summary>
        /// <param name="listItem"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        internal string GetLookUpValue(SPItemEventDataCollection listItem, string fieldName)
        {
            var lv = new SPFieldLookupValue(((listItem[fieldName])).ToString());
            return lv.LookupValue;
        }
    }
}
