/*
 * Carries four settable strings naming a school, a school class, a path and a user.
 */
using System;

namespace obvoTix.DirectoryService.Services
{
    public class FolderCleanup
    {
        public String School { get; set; }

        public String SchoolClass { get; set; }

        public String Path { get; set; }

        public String User { get; set; }
    }
}
