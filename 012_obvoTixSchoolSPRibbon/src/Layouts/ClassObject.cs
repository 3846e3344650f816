/*
 * Holds a class's title and numeric ID as plain get/set properties without validation. Until they
 * are set, the title is null and the ID is zero.
 */
using Microsoft.SharePoint.WebControls;


namespace obvoTix.School.SPRibbon.Layouts
{
    public class ClassObject
    {
        private string _ClassTitle;
        private int _ClassID;
     
        
        public string ClassTitle {
            get {
                return this._ClassTitle;
            }
            set {
                this._ClassTitle = value;
            }
        }

        public int ClassID
        {
            get
            {
                return this._ClassID;
            }
            set
            {
                this._ClassID = value;
            }
        }

    }
}
