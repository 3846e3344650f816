using System;

namespace obvoTix.Shared.Classes
{
    /// <summary>
    /// Klasse zur Kommunikation der ExamParticipiantStatusInfo
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ExamParticipiantStatusInfo
    {
        /// <summary>
        /// Gets or sets the exam participant.
        /// </summary>
        /// <value>
        /// The exam participant.
        /// </value>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public UserInfo ExamParticipant { get; set; }
        /// <summary>
        /// Gets or sets the exam participant computer.
        /// </summary>
        /// <value>
        /// The exam participant computer.
        /// </value>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ExamParticipantComputer { get; set; }
        /// <summary>
        /// Gets or sets the exam participant logon date time.
        /// </summary>
        /// <value>
        /// The exam participant logon date time.
        /// </value>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime ExamParticipantLogonDateTime { get; set; }
        /// <summary>
        /// Gets or sets the exam participant logoff date time.
        /// </summary>
        /// <value>
        /// The exam participant logoff date time.
        /// </value>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DateTime ExamParticipantLogoffDateTime { get; set; }
    }
}
