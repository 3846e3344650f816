// Stand-in for System.DirectoryServices (not part of the product): see Ldap.cs. An entry's
// access rules are kept with the entry object; OpenLDAP has no AD security descriptors to write
// them to. (The code that sets them names the account "Everyone", which Mono can't translate to
// a SID, so it stops before them.)
using System.Security.AccessControl;
using System.Security.Principal;

namespace System.DirectoryServices
{
    [Flags]
    public enum ActiveDirectoryRights
    {
        CreateChild = 1, DeleteChild = 2, ListChildren = 4, Self = 8, ReadProperty = 16, WriteProperty = 32,
        DeleteTree = 64, ListObject = 128, ExtendedRight = 256, Delete = 65536, ReadControl = 131072,
        GenericExecute = 131076, GenericWrite = 131112, GenericRead = 131220, WriteDacl = 262144,
        WriteOwner = 524288, GenericAll = 983551, Synchronize = 1048576, AccessSystemSecurity = 16777216
    }

    public class ActiveDirectoryAccessRule : ObjectAccessRule
    {
        public ActiveDirectoryAccessRule(IdentityReference identity, ActiveDirectoryRights adRights, AccessControlType type)
            : base(identity, (int)adRights, false, InheritanceFlags.None, PropagationFlags.None, Guid.Empty, Guid.Empty, type)
        {
        }

        public ActiveDirectoryRights ActiveDirectoryRights => (ActiveDirectoryRights)AccessMask;
    }

    public class ActiveDirectorySecurity : DirectoryObjectSecurity
    {
        public override Type AccessRightType => typeof(ActiveDirectoryRights);

        public override Type AccessRuleType => typeof(ActiveDirectoryAccessRule);

        public override Type AuditRuleType => typeof(ObjectAuditRule);

        public override AccessRule AccessRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited, InheritanceFlags inheritanceFlags,
            PropagationFlags propagationFlags, AccessControlType type, Guid objectType, Guid inheritedObjectType) =>
            new ActiveDirectoryAccessRule(identityReference, (ActiveDirectoryRights)accessMask, type);

        public override AuditRule AuditRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited, InheritanceFlags inheritanceFlags,
            PropagationFlags propagationFlags, AuditFlags flags, Guid objectType, Guid inheritedObjectType) =>
            throw new NotSupportedException();

        public override AccessRule AccessRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited, InheritanceFlags inheritanceFlags,
            PropagationFlags propagationFlags, AccessControlType type) =>
            new ActiveDirectoryAccessRule(identityReference, (ActiveDirectoryRights)accessMask, type);

        public override AuditRule AuditRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited, InheritanceFlags inheritanceFlags,
            PropagationFlags propagationFlags, AuditFlags flags) =>
            throw new NotSupportedException();

        public void AddAccessRule(ActiveDirectoryAccessRule rule) => base.AddAccessRule(rule);

        public bool RemoveAccessRule(ActiveDirectoryAccessRule rule) => base.RemoveAccessRule(rule);
    }
}
