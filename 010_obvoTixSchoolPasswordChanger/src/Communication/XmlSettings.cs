using System.Collections.Generic;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace obvoTix.School.PasswordChanger.Communication
{
    /// <summary>
    /// Zugriff auf Benutzerkonten
    /// </summary>
    internal class XmlSettings
    {
        #region Properties
        private XmlDocument _xdoc = new XmlDocument();
        private List<User> _userList = new List<User>();
        #endregion

        #region Constructor
        internal XmlSettings(SPWeb web)
        {
            string location = SPUtility.GetVersionedGenericSetupPath(@"TEMPLATE\LAYOUTS\obvoTix.School.PasswordChanger\UserAccounts.xml", 15);
            _xdoc.Load(location);
        }
        #endregion

        #region Methods
        internal void Initialize()
        {
            XmlElement root = _xdoc.DocumentElement;
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.Attributes != null)
                {
                    User usr = new User();

                    if(node.Attributes["Name"] != null)
                        usr.Name = node.Attributes["Name"].Value;

                    if (node.Attributes["Group"] != null)
                        usr.Group = node.Attributes["Group"].Value;

                    if (node.Attributes["Description"] != null)
                        usr.Description = node.Attributes["Description"].Value;

                    _userList.Add(usr);
                }
            }
        }
        #endregion

        #region Properties
        internal List<User> UserAccounts
        {
            get { return _userList; }
        }
        #endregion
    }
}
