namespace obvoTix.Shared.Helper
{
    using global::System;
    using global::System.Linq;

    using Microsoft.SharePoint;

    /// <summary>
    ///     SecurityHandler Class
    /// </summary>
    public static class SecurityHandler
    {
        /// <summary>
        ///     Create new Role / Group of Users
        /// </summary>
        /// <param name="_oSPWeb">SPWeb Site</param>
        /// <param name="_strGroupName">Group Name</param>
        public static SPGroup CreateSiteGroup(SPWeb _oSPWeb, string _strGroupName)
        {
            // The name check ignores case, so "Lehrer" and "lehrer" count as the same group.
            if (isGroupExist(_oSPWeb, _strGroupName))
            {
                throw new Exception(string.Format("Group '{0}' already exists", _strGroupName));
            }

            // The first site administrator becomes the group owner. No default user is set and the
            // description is empty.
            _oSPWeb.SiteGroups.Add(_strGroupName, _oSPWeb.SiteAdministrators[0], null, string.Empty);

            // The web is updated before the group is read back by name below.
            _oSPWeb.Update();

            return _oSPWeb.SiteGroups[_strGroupName];
        }

        /// <summary>
        ///     Check if Role / Group exists
        /// </summary>
        /// <param name="_oSPWeb">SPWeb Site</param>
        /// <param name="_strGroupName">Group Name</param>
        public static bool isGroupExist(SPWeb _oSPWeb, string _strGroupName)
        {
            // Case-insensitive comparison over all site groups of the site collection.
            return _oSPWeb.SiteGroups.Cast<SPGroup>().Any(g => String.Compare(g.Name, _strGroupName, true) == 0);
        }

        /// <summary>
        ///     Assigns Group and Role to SecuredObject (e.g. List, WebSite)
        /// </summary>
        /// <param name="_oSPWeb">SPWeb</param>
        /// <param name="_oISecurableObject">SecuredObject</param>
        /// <param name="_oSPRoleType">Role Type</param>
        /// <param name="_oSPGroup">Group</param>
        public static void AssignGroupRoleToSecurableObject(
            SPWeb _oSPWeb,
            SPSecurableObject _oISecurableObject,
            SPRoleType _oSPRoleType,
            SPGroup _oSPGroup)
        {
            // The first overload always passes true, so the parent's existing assignments are
            // copied when inheritance is broken.
            var theRoleAssignment = new SPRoleAssignment(_oSPGroup);
            var theRoleDefinition = _oSPWeb.RoleDefinitions.GetByType(_oSPRoleType);

            AssignRoleToSecurableObject(_oISecurableObject, theRoleDefinition, theRoleAssignment, true);
        }

        /// <summary>
        ///     Assigns Group and Role to SecuredObject (e.g. List, WebSite)
        /// </summary>
        /// <param name="_oSPWeb">SPWeb</param>
        /// <param name="_oISecurableObject">SecuredObject</param>
        /// <param name="_oSPRoleType">Role Type</param>
        /// <param name="_oSPGroup">Group</param>
        /// <param name="_boolCopyRoleAssignment">Flag wheter RoleAssignment should be copied</param>
        public static void AssignGroupRoleToSecurableObject(
            SPWeb _oSPWeb,
            SPSecurableObject _oISecurableObject,
            SPRoleType _oSPRoleType,
            SPGroup _oSPGroup,
            bool _boolCopyRoleAssignment)
        {
            var theRoleAssignment = new SPRoleAssignment(_oSPGroup);
            var theRoleDefinition = _oSPWeb.RoleDefinitions.GetByType(_oSPRoleType);

            AssignRoleToSecurableObject(_oISecurableObject, theRoleDefinition, theRoleAssignment, _boolCopyRoleAssignment);
        }

        /// <summary>
        ///     Concrete implementation for Role Assignment for given SecuredObject (e.g. List, WebSite)
        /// </summary>
        /// <param name="_oISecurableObject">securable object</param>
        /// <param name="_oSPRoleDefinition">role definition</param>
        /// <param name="_oSPRoleAssignment">role assignment</param>
        /// <param name="_boolCopyRoleAssignment">is copy role assignment?</param>
        private static void AssignRoleToSecurableObject(
            SPSecurableObject _oISecurableObject,
            SPRoleDefinition _oSPRoleDefinition,
            SPRoleAssignment _oSPRoleAssignment,
            bool _boolCopyRoleAssignment)
        {
            // The role definition is bound before the assignment is added, so the assignment
            // reaches the object with its role.
            _oSPRoleAssignment.RoleDefinitionBindings.Add(_oSPRoleDefinition);

            // Assignments can only be added to an object that has its own permissions. Inheritance
            // is broken only when the object still inherits, so the copy flag has no effect on
            // objects that already have unique assignments.
            if (!_oISecurableObject.HasUniqueRoleAssignments)
            {
                // With true, the parent's assignments are copied onto the object. With false, the
                // assignment added below starts a fresh set.
                _oISecurableObject.BreakRoleInheritance(_boolCopyRoleAssignment);
            }

            _oISecurableObject.RoleAssignments.Add(_oSPRoleAssignment);
        }
    }
}
