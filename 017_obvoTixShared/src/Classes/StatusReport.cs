using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace obvoTix.Shared.Classes
{
    /// <summary>
    ///     Bedeutet einen <see cref="StatusReport" />-Typ
    /// </summary>
    [DataContract]
    public class StatusReport : CommonInfo
    {
        /// <summary>
        /// StatusReport is listed as a known type on CommonInfo, so it can travel where CommonInfo
        /// is declared.
        /// </summary>
        private string _cancelMessage;
        /// <summary>
        /// Only the declared Exception type is known to the serializer. Assigning a derived
        /// exception type needs that type registered as known to serialize.
        /// </summary>
        private Exception _exception;
        private string _successMessage;
        private bool _successStatus;
        private string _userInfo;

        [DataMember]
        public string CancelMessage
        {
            get { return _cancelMessage; }
            set { _cancelMessage = value; }
        }

        [DataMember]
        public Exception Exception
        {
            get { return _exception; }
            set { _exception = value; }
        }

        [DataMember]
        public string SuccessMessage
        {
            get { return _successMessage; }
            set { _successMessage = value; }
        }

        /// <summary>
        /// This defaults to false, so a new report reads as unsuccessful until a success method is
        /// called.
        /// </summary>
        [DataMember]
        public bool SuccessStatus
        {
            get { return _successStatus; }
            set { _successStatus = value; }
        }

        [DataMember]
        public string UserInfo
        {
            get { return _userInfo; }
            set { _userInfo = value; }
        }

        /// <summary>
        ///     Erstellt ein <see cref="StatusReport" />-Objekt mit der Bedeutung eines ignorierten Vorgangs.
        /// </summary>
        /// <returns></returns>
        public StatusReport CreateCanceledStatusReport()
        {
            // The empty string sets CancelMessage to "" rather than leaving it null.
            return CreateCanceledStatusReport(string.Empty);
        }

        /// <summary>
        ///     Erstellt ein <see cref="StatusReport" />-Objekt mit der Bedeutung eines ignorierten Vorgangs inkl. der
        ///     Medlungsausgabe (z.B. Vorgang ignoriert, weil das Resultat der bisherigen Tätigkeit abhängig ist i.e. Lehrer hat
        ///     keine Klasse)!.
        /// </summary>
        /// <param name="canceledMessage"></param>
        /// <returns></returns>
        public StatusReport CreateCanceledStatusReport(string canceledMessage)
        {
            // This changes the current object and returns it; no new report is created.
            // SuccessMessage is not cleared, so a report first marked successful keeps its old
            // success text.
            CancelMessage = canceledMessage;
            SuccessStatus = false;
            return this;
        }

        /// <summary>
        ///     Erstellt ein <see cref="StatusReport" />-Objekt mit der Bedeutung eines erfolgreichen Vorgangs.
        /// </summary>
        /// <returns></returns>
        public StatusReport CreateSuccessFullStatusReport()
        {
            return CreateSuccessFullStatusReport(string.Empty);
        }

        /// <summary>
        ///     Erstellt ein <see cref="StatusReport" />-Objekt mit der Bedeutung eines erfolgreichen Vorgangs inkl. der
        ///     Medlungsausgabe (z.B. Vorgang ignoriert, weil das Resultat der bisherigen Tätigkeit abhängig ist i.e. Lehrer hat
        ///     keine Klasse)!.
        /// </summary>
        /// <param name="successMessage"></param>
        /// <returns></returns>
        public StatusReport CreateSuccessFullStatusReport(string successMessage)
        {
            // CancelMessage is left untouched here. The last Create call decides SuccessStatus.
            SuccessMessage = successMessage;
            SuccessStatus = true;
            return this;
        }

        /// <summary>
        /// Modus einer Klasse
        /// kann per Login aktiviert werden
        /// </summary>
        [DataMember]
        public bool ClassMode { get; set; }

        /// <summary>
        /// This is null unless set, and it is serialized as a list of key/value pairs.
        /// </summary>
        [DataMember]
        public Dictionary<string, List<string>> LoginFormInformation { get; set; }

        [DataMember]
        public UserInfo LoggedOnUser { get; set; }

        [DataMember]
        public ExamInfo CurrentExamInfo { get; set; }

        [DataMember]
        public ComputerInfo Client { get; set; }

        [DataMember]
        public List<string> NetworkDrives { get; set; }
    }
}
