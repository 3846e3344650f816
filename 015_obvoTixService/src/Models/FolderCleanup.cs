/*
 * Data record naming a school, a class, a folder path and a user.
 */
namespace obvoTix.Service.Models
{
    public class FolderCleanup
    {
        public string School { get; set; }
        public string SchoolClass { get; set; }
        public string Path { get; set; }
        public string User { get; set; }
    }
}
