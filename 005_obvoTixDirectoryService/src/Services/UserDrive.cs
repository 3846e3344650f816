/*
 * Pairs a username string with a network drive string, both freely settable.
 */
using System;

namespace obvoTix.DirectoryService.Services
{
    public class UserDrive
    {
        public String Username { get; set; }

        public String Networkdrive { get; set; }
    }
}
