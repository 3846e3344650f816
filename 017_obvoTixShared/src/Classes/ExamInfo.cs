using obvoTix.Shared.Enums;
using System.Collections.Generic;

namespace obvoTix.Shared.Classes
{
    /// <summary>
    /// One exam as a data contract: its lead, substitute, participants, status and requested
    /// action. Each member is serialized independently; any of them may be null after
    /// deserialization.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ExamInfo : CommonInfo
    {
        /// <summary>
        /// Gets or sets the exam action type.
        /// </summary>
        /// <value>
        /// The exam action type.
        /// </value>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ExamActionType ExamActionType { get; set; }
        /// <summary>
        /// Gets or sets the exam lead.
        /// </summary>
        /// <value>
        /// The exam lead.
        /// </value>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public UserInfo ExamLead { get; set; }
        /// <summary>
        /// Gets or sets the name of the exam.
        /// </summary>
        /// <value>
        /// The name of the exam.
        /// </value>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ExamName { get; set; }
        /// <summary>
        /// Gets or sets the exam participiant status info.
        /// </summary>
        /// <value>
        /// The exam participiant status info.
        /// </value>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ExamParticipiantStatusInfo ExamParticipiantStatusInfo { get; set; }
        /// <summary>
        /// Gets or sets the exam participants.
        /// </summary>
        /// <value>
        /// The exam participants.
        /// </value>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<UserInfo> ExamParticipants { get; set; }
        /// <summary>
        /// Gets or sets the exam start date.
        /// </summary>
        /// <value>
        /// The exam start date.
        /// </value>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime ExamStartDate { get; set; }
        /// <summary>
        /// Gets or sets the exam substitute.
        /// </summary>
        /// <value>
        /// The exam substitute.
        /// </value>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public UserInfo ExamSubstitute { get; set; }
        /// <summary>
        /// Gets or sets the exam URL.
        /// </summary>
        /// <value>
        /// The exam URL.
        /// </value>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ExamUrl { get; set; }
    }
}
