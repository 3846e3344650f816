/*
 * Defines a serializable record of one user: names, contact and login details, session times, a
 * teacher flag, XML payloads kept as strings, and links to related classes. It builds on
 * CommonInfo. Every property reads and writes its own private field with no checks or conversion,
 * so values pass through unchanged in both directions.
 */
using System.Runtime.Serialization;

namespace obvoTix.Shared.Classes {
    /// <summary>
    /// With DataContract, only members marked DataMember are serialized. Each wire name comes from
    /// the property name, so renaming a property changes the contract that other parties read.
    /// </summary>
    [DataContract]
    public class UserInfo: obvoTix.Shared.Classes.CommonInfo {
        private string ClassModeXMLField;

        private string ClassNameField;

        private string ClientInformationXMLField;

        private string EmailField;

        private string FirstNameField;

        private string LastNameField;

        private string LogoffDateField;

        private string LogonDateField;

        /// <summary>
        /// The parent, transfer source and transfer destination classes are held as object
        /// references, so serializing a user also serializes whatever ClassInfo objects they point
        /// to.
        /// </summary>
        private obvoTix.Shared.Classes.ClassInfo ParentClassField;

        private string PasswordField;

        private string SchooTypeField;

        /// <summary>
        /// A bool cannot be null, so a user built without setting this flag serializes as false,
        /// not as a missing value.
        /// </summary>
        private bool TeacherField;

        private obvoTix.Shared.Classes.ClassInfo TransferDestinationClassField;

        private obvoTix.Shared.Classes.ClassInfo TransferSourceClassField;

        private string UserLoginXMLField;

        private string UserNameField;

        [DataMember]
        public string ClassModeXML {
            get { return ClassModeXMLField; }
            set { ClassModeXMLField = value; }
        }

        [DataMember]
        public string ClassName {
            get { return ClassNameField; }
            set { ClassNameField = value; }
        }

        [DataMember]
        public string ClientInformationXML {
            get { return ClientInformationXMLField; }
            set { ClientInformationXMLField = value; }
        }

        [DataMember]
        public string Email {
            get { return EmailField; }
            set { EmailField = value; }
        }

        [DataMember]
        public string FirstName {
            get { return FirstNameField; }
            set { FirstNameField = value; }
        }

        [DataMember]
        public string LastName {
            get { return LastNameField; }
            set { LastNameField = value; }
        }

        /// <summary>
        /// Logon and logoff times are kept as plain strings, so no date parsing or format checks
        /// happen in this class.
        /// </summary>
        [DataMember]
        public string LogoffDate {
            get { return LogoffDateField; }
            set { LogoffDateField = value; }
        }

        [DataMember]
        public string LogonDate {
            get { return LogonDateField; }
            set { LogonDateField = value; }
        }

        [DataMember]
        public obvoTix.Shared.Classes.ClassInfo ParentClass {
            get { return ParentClassField; }
            set { ParentClassField = value; }
        }

        [DataMember]
        public string Password {
            get { return PasswordField; }
            set { PasswordField = value; }
        }

        /// <summary>
        /// The wire name follows this property name exactly as spelled, so the spelling must stay
        /// matched on both sides of the contract.
        /// </summary>
        [DataMember]
        public string SchooType {
            get { return SchooTypeField; }
            set { SchooTypeField = value; }
        }

        [DataMember]
        public bool Teacher {
            get { return TeacherField; }
            set { TeacherField = value; }
        }

        [DataMember]
        public obvoTix.Shared.Classes.ClassInfo TransferDestinationClass {
            get { return TransferDestinationClassField; }
            set { TransferDestinationClassField = value; }
        }

        [DataMember]
        public obvoTix.Shared.Classes.ClassInfo TransferSourceClass {
            get { return TransferSourceClassField; }
            set { TransferSourceClassField = value; }
        }

        /// <summary>
        /// The XML-named properties hold raw text, and nothing in this class parses or checks it.
        /// </summary>
        [DataMember]
        public string UserLoginXML {
            get { return UserLoginXMLField; }
            set { UserLoginXMLField = value; }
        }

        [DataMember]
        public string UserName {
            get { return UserNameField; }
            set { UserNameField = value; }
        }
    }
}
