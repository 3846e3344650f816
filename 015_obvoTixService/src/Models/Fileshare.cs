/*
 * Data record for one file share: its name, full path, share type and user type, an untyped
 * parent, and flags for having contents and being compliant.
 */
using FileshareTypes = obvoTix.Shared.Enums.FileshareTypes;
using obvoTix.Service.Helper;

namespace obvoTix.Service.Models
{
    public class Fileshare
    {
        public string Name { get; set; }
        public string FullPath { get; set; }
        public FileshareTypes FileshareType { get; set; }
        public UserType UserType { get; set; }
        public object Parent { get; set; }
        public bool HasContents { get; set; }
        public bool IsCompliant { get; set; }
    }
}
