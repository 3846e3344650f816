using Microsoft.SharePoint;
using System.Collections.Generic;

namespace obvoTix.School.Exam.Shared.Helper
{
    /// <summary>
    /// The helper handles the gernaral retrieval of sharepoint values
    /// </summary>
    internal class SPValueHelper
    {
        internal List<string> GetCollectionLookUpValues(SPItemEventDataCollection listItem, string fieldName)
        {
            var lookUpValues = new List<string>();

            var fieldLookupValues =
                new SPFieldLookupValueCollection(listItem[fieldName] as string);

            foreach (SPFieldLookupValue fieldValue in fieldLookupValues)
                lookUpValues.Add(fieldValue.LookupValue);

            return lookUpValues;
        }

        internal List<string> GetItemLookUpValues(SPListItem listItem, string fieldName)
        {
            var lookUpValues = new List<string>();

            var fieldLookupValues = new SPFieldLookupValueCollection(listItem[fieldName].ToString());

            foreach (SPFieldLookupValue fieldValue in fieldLookupValues)
                lookUpValues.Add(fieldValue.LookupValue);

            return lookUpValues;
        }

        internal string GetListId(SPItemEventProperties properties)
        {
            return properties.ListId.ToString().ToUpper();
        }

        internal string GetListItemDataFieldValue(SPItemEventDataCollection listItem, string fieldName)
        {
            string fieldValue = string.Empty;

            if (!string.IsNullOrEmpty(listItem[fieldName].ToString()))
                fieldValue = listItem[fieldName].ToString();

            return fieldValue;
        }
        internal string GetListItemFieldValue(SPListItem listItem, string fieldName)
        {
            return listItem.GetFormattedValue(fieldName);
        }

        internal int GetLookUpId(SPListItem listItem, string fieldName)
        {
            return new SPFieldLookupValue(listItem[fieldName] as string).LookupId;
        }

        internal string GetLookUpValue(SPListItem listItem, string fieldName)
        {
            return
                new SPFieldLookupValue(listItem[fieldName].ToString()).LookupValue;
        }

        internal string GetLookUpValue(SPItemEventDataCollection listItem, string fieldName)
        {
            return
                new SPFieldLookupValue(listItem[fieldName].ToString()).
                    LookupValue;
        }
    }
}
