using System;
using System.DirectoryServices;
using System.Collections;
using System.Text;
using obvoTix.Shared.Enums;

namespace obvoTix.DirectoryService
{
    public class Connection
    {
        /// <summary>
        /// Root entry shared by SearchAll, SearchOne and Close; the other methods do not use it.
        /// </summary>
        private DirectoryEntry _Connection;

        public Connection(obvoTix.Shared.Configuration Config)
        {
            _Connection = new DirectoryEntry("LDAP://" + Config.IP + ":" + Config.Port + "/" + new obvoTix.DirectoryService.Services.CommonService().GetSettingItem("LDAPFQDN"));
        }

        public SearchResultCollection SearchAll(string Query)
        {
            // The query is used as the filter exactly as given, with no escaping, and the Subtree
            // scope covers the root and every level beneath it.
            return new DirectorySearcher(_Connection, Query) { SearchScope = SearchScope.Subtree }.FindAll();
        }

        public void Close()
        {
            _Connection.Close();
        }

        public SearchResult SearchOne(string Query)
        {
            // FindOne returns the first match under the root, or null when nothing matches.
            return new DirectorySearcher(_Connection, Query) { SearchScope = SearchScope.Subtree }.FindOne();
        }

        public void CreateOU(string parentPath, string ouPath)
        {
            // parentPath is a DN without the prefix, and ouPath is the relative name of the new
            // unit, for example OU=Sales.
            DirectoryEntry dirEntryy = new DirectoryEntry("LDAP://" + parentPath);
            // The child exists in the directory only after CommitChanges writes it.
            dirEntryy.Children.Add(ouPath, "OrganizationalUnit").CommitChanges();
        }


        /// <summary>
        /// method checks wether a specific ojbect exists or not 
        /// </summary>
        /// <param name="objectPath">the examined object's path</param>
        public bool Exists(string objectPath)
        {
            bool returnvalue = false;

            // The prefix is added here, so objectPath must be a bare DN.
            if (DirectoryEntry.Exists("LDAP://" + objectPath))
            {
                returnvalue = true;
            }

            return returnvalue;
        }

        public void Move(string objectLocation, string newLocation)
        {
            // objNewOU holds the object being moved and objOU the target container, and both
            // arguments must be full LDAP paths.
            DirectoryEntry objNewOU = new DirectoryEntry(objectLocation);
            DirectoryEntry objOU = new DirectoryEntry(newLocation);
            // Reusing the current relative name, for example CN=PC01, keeps the object's name
            // unchanged under its new parent.
            string nwObjName = objNewOU.Name;
            objNewOU.MoveTo(objOU, nwObjName);
            objOU.Close();
            objNewOU.Close();
        }

        public static ArrayList GetUsedAttributes(string objectDn)
        {
            // Static, so it binds on its own and does not need an open Connection.
            DirectoryEntry deRootDSE = new DirectoryEntry("LDAP://" + objectDn);

            ArrayList usedAttributesCollection = new ArrayList();

            //each property name
            foreach (string propertyname in deRootDSE.Properties.PropertyNames)
            {
                // Collects the attribute names held in the entry's property cache for the object.
                usedAttributesCollection.Add(propertyname);
            }
            return usedAttributesCollection;
        }

        /// <summary>
        /// Enumerates all objects of an OU specified by an OU object's DN and an object class.
        /// The search will not search child OUs and will therefore stay within one level
        /// </summary>
        /// <param name="OuDn">The ou which will be enumerated</param>
        /// <param name="objectClass">COMPUTER, USER, GROUP</param>
        /// <returns>Returns an ArrayList containing the DNs of the result</returns>
        public ArrayList EnumerateOU(string OuDn, obvoTix.Shared.Enums.objectClass objectClass)
        {
            ArrayList returnvalue = new ArrayList();
            try
            {

                //Create Directory Entry to the OUs ObjectDN
                DirectoryEntry directoryEntry = new DirectoryEntry(OuDn);

                //create DirectorySearcher based on created directory entry
                DirectorySearcher directorySearcher = new DirectorySearcher(directoryEntry);
                directorySearcher.SearchScope = SearchScope.OneLevel;

                //specify the object class
                directorySearcher.Filter = "(objectClass=" + objectClass + ")";

                //Start recursing this OU to find objects
                foreach (DirectoryEntry childEntry in directoryEntry.Children)
                {
                    string objectDN = childEntry.Path.ToString();
                    returnvalue.Add(objectDN.Remove(0, 7));
                    childEntry.Close();
                    childEntry.Dispose();
                }
                directoryEntry.Close();
                directoryEntry.Dispose();
            }
            catch (DirectoryServicesCOMException dse)
            {
                // The error is only written to the console, so the caller receives whatever DNs
                // were collected before the failure, possibly none.
                Console.WriteLine("An Error Occurred: " + dse.Message);
            }
            return returnvalue;
        }

        public string GetAttributeFromDN(string attributeName, string objectDn)
        {
            DirectoryEntry directoryEntry = new DirectoryEntry(objectDn);
            // Convert.ToString turns a missing attribute, whose Value is null, into an empty
            // string.
            string returnvalue = Convert.ToString(directoryEntry.Properties[attributeName].Value);
            directoryEntry.Close();
            directoryEntry.Dispose();
            return returnvalue;
        }

        public ArrayList AttributeValuesMultiString(string attributeName
                                                    , string objectDn
                                                    , ArrayList valuesCollection
                                                    , bool recursive)
        {
            DirectoryEntry directoryEntry = new DirectoryEntry(objectDn);
            IEnumerator enumerator = directoryEntry.Properties[attributeName].GetEnumerator();
            while (enumerator.MoveNext())
            {
                // The Contains check drops duplicate values, and in recursive mode it also stops
                // revisiting a DN, so a cycle such as A listing B and B listing A ends.
                if (enumerator.Current != null && !valuesCollection.Contains(enumerator.Current.ToString()))
                {
                    valuesCollection.Add(enumerator.Current.ToString());
                    if (recursive)
                    {

                        // Each value is treated as the DN of another object, and that object's
                        // same attribute is read into the same list, which is shared across all
                        // calls.
                        AttributeValuesMultiString(attributeName, "LDAP://" + enumerator.Current.ToString(), valuesCollection, true);
                    }
                }
            }
            directoryEntry.Close();
            directoryEntry.Dispose();
            return valuesCollection;
        }

        /// <summary>
        /// Gets the DistinguishedName for an Object
        /// </summary>
        /// <param name="objectCls">the object's class, e.g. computer, user etc...</param>
        /// <param name="returnValue">Specifies whether the distinguishedName or the objectGUID is returned</param>
        /// <param name="objectName">a name, login-name or whatever string that is a valid LDAP filter input</param>
        /// <returns>the object's distinguishedName or objectGUID (if specified by returnValue</returns>
        public string GetObjectDistinguishedName(obvoTix.Shared.Enums.objectClass objectCls, obvoTix.Shared.Enums.returnType returnValue, string objectName, string LdapDomain)
        {
            //LDAP: query for an object based on input string


            string objectDn = String.Empty;
            DirectoryEntry ldapRoot = new DirectoryEntry("LDAP://" + LdapDomain);

            DirectorySearcher ds = new DirectorySearcher(ldapRoot);

            // Escaping happens before concatenation, so input such as a*(b) reaches the filter as
            // a\2a\28b\29 and matches literally.
            string filterName = EscapeLdapFilterValue(objectName);

            switch (objectCls)
            {
                case objectClass.USER:
                    ds.Filter = "(&(objectClass=user)(|(cn=" + filterName + ")(sAMAccountName=" + filterName + ")))";
                    break;
                case objectClass.GROUP:
                    ds.Filter = "(&(objectClass=group)(|(cn=" + filterName + ")(dn=" + filterName + ")))";
                    break;
                case objectClass.COMPUTER:
                    ds.Filter = "(&(objectClass=computer)(|(cn=" + filterName + ")(dn=" + filterName + ")))";
                    break;
            }

            // Only the first match is used when several objects share the name.
            SearchResult searchResult = ds.FindOne();

            if (searchResult == null)
            {
                // A missing object surfaces as an exception that names the object and domain, not
                // as an empty result.
                throw new NullReferenceException("unable to locate the distinguishedName for the object " + objectName + " in the " + LdapDomain + " domain");
            }
            else
            {
                DirectoryEntry directoryObject = searchResult.GetDirectoryEntry();

                // A returnType other than the two handled here leaves objectDn as an empty string.
                if (returnValue.Equals(returnType.DISTINGUISHEDNAME))
                {
                    // The prefix is added, so the result can be passed straight to the methods
                    // that expect full paths.
                    objectDn = "LDAP://" + directoryObject.Properties["distinguishedName"].Value;


                }
                if (returnValue.Equals(returnType.OBJECTGUID))
                {
                    objectDn = directoryObject.Guid.ToString();
                }

            }

            ldapRoot.Close();
            ldapRoot.Dispose();
            ds.Dispose();
            return objectDn;
        }

        public string ConvertDNtoGUID(string objectDN)
        {
            DirectoryEntry objectEntry = new DirectoryEntry(objectDN);
            return objectEntry.Guid.ToString();
        }

        public static string ConvertGuidToDn(string GUID)
        {
            DirectoryEntry entry = new DirectoryEntry();
            string guid = GUID;

            // concatenate the LDAP uri with the GUID
            DirectoryEntry entryByGuid = new DirectoryEntry("LDAP://<GUID=" + guid + ">");

            return entryByGuid.Properties["distinguishedName"].Value.ToString();


        }

        private static string EscapeLdapFilterValue(string value)
        {
            // Null and empty input are returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder();
            foreach (char character in value)
            {
                // The backslash, asterisk, both parentheses and NUL are each replaced by a
                // backslash and their two-digit hex code, as LDAP filter syntax requires. All
                // other characters pass through as they are.
                switch (character)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(character);
                        break;
                }
            }
            return escaped.ToString();
        }
    }
}
