/*
 * Builds a student or teacher DTO from the field values of a SharePoint item event, and looks up
 * the class and school items that those fields point to on the same web. ConvertToMLObject walks
 * the DTO's public properties by reflection and maps each property name to a SharePoint field name
 * through ServiceConnector. It then fills the property by rules that depend on its name.
 * GetClassItem and GetSchoolItem find their list by URL and return one item by ID. A property
 * whose read or conversion throws is skipped and keeps its default value.
 */
using System;
using System.DirectoryServices;
using System.Reflection;
using Microsoft.SharePoint;
using obvoTix.Shared.Communication;
using obvoTix.Shared.Enums;
using obvoTix.Shared.Models;
using obvoTix.School.Event.Enums;

namespace obvoTix.School.Event.Helper
{
    class SharePoint
    {
        /// <summary>
        /// GetItemById throws when no item has the given ID, so a missing class ends up in the
        /// caller's catch-all rather than in its null check.
        /// </summary>
        internal static SPListItem GetClassItem(SPWeb web, int itemId)
        {
            SPList list;
            // The GUID is upper-cased as a string and then parsed back; Guid parsing ignores case,
            // so the result is the same list ID.
            Guid myGuid = new Guid(ListItemId.GetListByUrl(web, FieldNames.Class).ToString().ToUpper());
            list = web.Lists.GetList(myGuid, true);

            SPListItem item = list.GetItemById(itemId);
            return item;
        }

        internal static SPListItem GetSchoolItem(SPWeb web, int itemId)
        {
            SPList list;
            Guid myGuid = new Guid(ListItemId.GetListByUrl(web, FieldNames.SchoolTypes).ToString().ToUpper());
            list = web.Lists.GetList(myGuid, true);

            SPListItem item = list.GetItemById(itemId);
            return item;
        }

        internal static T ConvertToMLObject<T>(SPWeb web, SPItemEventDataCollection listItem)
        {
            // Only DtoStudent and DtoTeacher are accepted; any other T throws before SharePoint is
            // touched.
            if (!(typeof(T) == typeof(DtoStudent)) && !(typeof(T) == typeof(DtoTeacher)))
                throw new NotImplementedException("Der Eingabetyp " + typeof(T).Name + " wird derzeit nicht unterstützt!");

            ServiceConnector serviceConnector = new ServiceConnector();
            // Starts as a plain DtoUser only to satisfy definite assignment; the type check above
            // guarantees that one of the two branches below replaces it.
            DtoUser dtoUser = new DtoUser();
            if (typeof(T) == typeof(DtoStudent))
            {
                dtoUser = new DtoStudent();
                dtoUser.Role = UserType.Student;

            }
            else if (typeof(T) == typeof(DtoTeacher))
            {
                dtoUser = new DtoTeacher();
                dtoUser.Role = UserType.Teacher;
            }

            // Properties are read from the runtime type, so they include the student-only or
            // teacher-only members as well as those inherited from DtoUser.
            foreach (PropertyInfo property in dtoUser.GetType().GetProperties())
            {
                try
                {
                    // If the field-name mapping or the indexer throws, the empty catch below skips
                    // just this property, and the loop goes on with the next one.
                    object o = listItem[serviceConnector.GetSharePointField(property.Name)];
                    // The property name is matched here without regard to case, while every other
                    // branch needs an exact name.
                    if (dtoUser.GetType() == typeof(DtoStudent) && property.Name.ToLower() == "schoolclass")
                    {
                        // The class field holds a list item ID. For example, the value 7 loads
                        // class item 7, sets SchoolClass to its title, reads its School lookup for
                        // the long name and the school's ID, and then loads that school item for
                        // its Kuerzel value.
                        SPListItem classItem = SharePoint.GetClassItem(web, Convert.ToInt32(o));
                        if (classItem != null)
                        {
                            ((DtoStudent)dtoUser).SchoolClass = classItem.Title;
                            SPFieldLookupValue spSchoolValue = new SPFieldLookupValue(classItem[serviceConnector.GetSharePointField("School")].ToString());
                            dtoUser.SchoolLong = spSchoolValue.LookupValue;
                            SPListItem schoolItem = SharePoint.GetSchoolItem(web, spSchoolValue.LookupId);
                            if (schoolItem != null)
                                dtoUser.School = schoolItem["Kuerzel"].ToString();
                        }
                    }
                    else if (dtoUser.GetType() == typeof(DtoTeacher) && property.Name == "School")
                    {
                        // For a teacher, the School field holds the school item's ID directly. The
                        // item's Kuerzel value goes to School and its title to SchoolLong.
                        SPListItem schoolItem = SharePoint.GetSchoolItem(web, Convert.ToInt32(o));
                        if (schoolItem != null)
                        {
                            dtoUser.School = schoolItem["Kuerzel"].ToString();
                            dtoUser.SchoolLong = schoolItem.Title.ToString();
                        }
                    }
                    else if (property.Name == "IsInternetLocked" || property.Name == "ExpirePasswordNow" || property.Name == "PasswordNeverExpires" ||
                             property.Name == "UserCannotChangePassword")
                    {
                        property.SetValue(dtoUser, Convert.ToBoolean(o));
                    }
                    else if (property.Name == "ID")
                    {
                        property.SetValue(dtoUser, Convert.ToInt32(o));
                    }
                    else if (property.Name == "Enabled")
                    {
                        // The field value is inverted: a stored true gives Enabled false, and a
                        // stored false gives Enabled true.
                        dtoUser.Enabled = !Convert.ToBoolean(o);
                    }
                    else
                    {
                        // School and SchoolLong are filled only by the lookup branches above, so
                        // raw field values must not overwrite them whichever order the properties
                        // are visited in.
                        if (property.Name != "School" && property.Name != "SchoolLong")
                            property.SetValue(dtoUser, o);
                    }
                }
                catch (Exception)
                {
                }
            }
            // The cast goes through object because C# cannot convert DtoUser straight to an
            // unconstrained T; the runtime type matches T because of the check at the top.
            return (T)(object)dtoUser;
        }
    }
}
