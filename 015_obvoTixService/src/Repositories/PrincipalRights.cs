/*
 * Pairs an Active Directory principal with the file system rights to grant it. New instances
 * default to reading, writing and appending data, reading and writing attributes and extended
 * attributes, and reading permissions, without delete or permission changes.
 */
using System.DirectoryServices.AccountManagement;
using System.Security.AccessControl;

namespace obvoTix.Service.Repositories
{
    /// <summary>
    /// Kapselt Berechtigungen für AD, Systemordner
    /// </summary>
    internal class PrincipalRights
    {
        internal PrincipalRights()
        {
            this.FileSystemRights = FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes |  FileSystemRights.WriteExtendedAttributes | FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes | FileSystemRights.ReadPermissions;
        }

        public Principal Principal { get; set; }
        public FileSystemRights FileSystemRights { get; set; }
    }
}
