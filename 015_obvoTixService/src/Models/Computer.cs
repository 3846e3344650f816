/*
 * Plain data record for one computer: its name, network addresses, user, room by name and by id,
 * and two lock flags.
 */
namespace obvoTix.Service.Models
{
    public class Computer
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string IP { get; set; }
        public string MAC { get; set; }
        public string User { get; set; }
        public string Room { get; set; }
        public int RoomId{ get; set; }
        public bool InternetLock { get; set; }
        public bool ComputerLock { get; set; }
    }
}
