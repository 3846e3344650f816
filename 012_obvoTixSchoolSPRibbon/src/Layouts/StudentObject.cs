/*
 * Carries a student's names, user name, school year and numeric ID as simple properties, plus a
 * combined display string. The display string is built on first read and cached, so it reflects
 * the parts set before that read, not later changes to them.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace obvoTix.School.SPRibbon.Layouts
{
    public class StudentObject
    {
        private string _StudentLastName;
        private string _StudentFirstName;
        private string _StudentUserName;
        /// <summary>
        /// Cache behind ConcatName; null or empty means it has not been built yet.
        /// </summary>
        private string mConcatName;
        private string _SchoolYear;
        private int _StudentID;
        

        public string StudentLastName {
            get {
                return this._StudentLastName;
            }
            set {
                this._StudentLastName = value;
            }
        }

        public string StudentFirstName
        {
            get
            {
                return this._StudentFirstName;
            }
            set
            {
                this._StudentFirstName = value;
            }
        }

        public string StudentUserName
        {
            get
            {
                return this._StudentUserName;
            }
            set
            {
                this._StudentUserName = value;
            }
        }

        public string SchoolYear
        {
            get {
                return this._SchoolYear;
            }
            set {
                this._SchoolYear = value;
            }
        }

        public int StudentID
        {
            get
            {
                return this._StudentID;
            }
            set
            {
                this._StudentID = value;
            }
        }

        public string ConcatName
        {

            get
            {
                // An empty value counts as unset, so even after an empty value is assigned, the
                // next read rebuilds the string from the parts.
                if (string.IsNullOrEmpty(this.mConcatName))
                {
                    // E.g. user name jdoe, last name Doe and first name Jane give "jdoe - Doe,
                    // Jane"; null parts become empty text.
                    this.mConcatName = string.Format("{0} - {1}, {2}", this.StudentUserName, this.StudentLastName, this.StudentFirstName); ;
                }
                return mConcatName;
            }
            set
            {
                // A non-empty value set here replaces the built format until it is changed again.
                this.mConcatName = value;
            }
        }
    }
}
