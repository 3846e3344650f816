using System.Collections.Generic;

namespace obvoTix.School.Exam.Shared
{
    public class TransferUser
    {
        public string Domain { get; set; }
        public string AccountName { get; set; }
        public string MySitePath { get; set; }
        public string TargetPath { get; set; }
    }

    public class TransferUserCollection
    {
        public List<TransferUser> TransferUserList;
    }
}
