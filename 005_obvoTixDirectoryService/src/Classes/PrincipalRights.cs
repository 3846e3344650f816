/*
 * Pairs a directory principal with the file system rights it should get, defaulting the rights to
 * a read, write and append set that callers may replace.
 */
using System.DirectoryServices.AccountManagement;
using System.Security.AccessControl;

namespace obvoTix.DirectoryService.Classes
{
  public class PrincipalRights
  {
    public PrincipalRights()
    {
      // Default mask combines data, attribute and extended attribute read and write plus
      // ReadPermissions, leaving out Delete, ExecuteFile and ChangePermissions.
      FileSystemRights =
        System.Security.AccessControl.FileSystemRights.ReadData |
        System.Security.AccessControl.FileSystemRights.WriteData |
        System.Security.AccessControl.FileSystemRights.AppendData |
        System.Security.AccessControl.FileSystemRights.ReadExtendedAttributes |
        System.Security.AccessControl.FileSystemRights.WriteExtendedAttributes |
        System.Security.AccessControl.FileSystemRights.ReadAttributes |
        System.Security.AccessControl.FileSystemRights.WriteAttributes |
        FileSystemRights.ReadPermissions;
    }

    public Principal Principal { get; set; }
    public FileSystemRights FileSystemRights { get; set; }
  }
}
