/*
 * Carries a command string and the computer names it targets; the constructor starts the list
 * empty so callers can add to it at once.
 */
using System.Collections.Generic;

namespace obvoTix.Service.Models
{
    public class ComputerControlInfo
    {
        public ComputerControlInfo()
        {
            computerNames = new List<string>();
        }

        public List<string> computerNames { get; set; }
        public string command { get; set; }
    }
}
