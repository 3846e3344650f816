using System;
using System.Data.Entity;
using obvoTix.Service.Helper;

namespace obvoTix.Service.Models
{
    /// <summary>
    /// Records one file transfer to or from a share, saved through ShareFileContext.
    /// </summary>
    public class ShareFile
    {
        public ShareFile()
        {

        }

        public Guid ID { get; set; }
        public DateTime TimeStamp { get; set; }
        
        //Auto-generated Title of the program comparing the file
        public string Title { get; set; }

        // Read or Write mode
        public ShareModes Mode { get; set; }

        //Servername oder Computername
        public string Item { get; set; }
             
        //Source Folder Path
        public string Path { get; set; }
        
        //Person & Sender and source of the folder
        public string Initiator { get; set; }

        // Target file path, concatenated list
        public string Files { get; set; }
    }


}
