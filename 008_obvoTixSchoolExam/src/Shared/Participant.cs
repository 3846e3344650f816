using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using Microsoft.SharePoint;
using obvoTix.School.Exam.Configuration;
using obvoTix.ServiceReferences.CommonService;
using obvoTix.Shared.Helper;
using obvoTix.School.Exam.Shared.Enums;
using obvoTix.School.Exam.Shared.Helper;


namespace obvoTix.School.Exam.Shared
{
    public class Participant
    {
        public string AccountName { get; set; }
    }

    public class ParticipantCollection
    {
        public List<Participant> PeopleTypeCollection;
    }
}
