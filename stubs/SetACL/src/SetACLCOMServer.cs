// Stand-in for the SetACL COM component (not part of the product). Print-server ACLs can't be
// had here: each call is checked and recorded, and Run() reports in the file named by the
// variable SETACL_LOG (default: SetACL.log in the working folder) the ACE it would set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SetACLCOMLibrary
{
    [ComImport, Guid("8A5AD3C5-8F2A-4B25-9C69-4C2C7F4A0D11"), CoClass(typeof(SetACLCOMServerClass))]
    public interface SetACLCOMServer
    {
        int SendMessageEvents(bool sendMessageEvents);
        int SetObject(string objectName, int objectType);
        int SetAction(int action);
        int AddACE(string trustee, string permission, int accessMode, bool inheritance, int applyTo, int aceType);
        int AddAction(int action);
        int SetObjectFlags(int daclProtected, int saclProtected, bool daclResetChildObjects, bool saclResetChildObjects);
        int Run();
    }

    [Guid("13379563-8F21-4579-8AC7-CBCD488735DB"), ClassInterface(ClassInterfaceType.None)]
    public class SetACLCOMServerClass : SetACLCOMServer
    {
        private readonly List<string> steps = new List<string>();
        private string objectName;

        public int SendMessageEvents(bool sendMessageEvents) => 0;

        /// <summary>Object types 1 (file) to 6; 3 is a printer.</summary>
        public int SetObject(string objectName, int objectType)
        {
            if (string.IsNullOrEmpty(objectName) || objectType < 1 || objectType > 6) return 1;
            this.objectName = objectName;
            steps.Add("object " + objectName + " type " + objectType);
            return 0;
        }

        public int SetAction(int action) => Step("action " + action, action > 0);

        public int AddACE(string trustee, string permission, int accessMode, bool inheritance, int applyTo, int aceType) =>
            Step(string.Format("ace trustee={0} permission={1} access={2} inherit={3} applyTo={4} type={5}", trustee, permission, accessMode, inheritance, applyTo, aceType),
                !string.IsNullOrEmpty(trustee) && !string.IsNullOrEmpty(permission));

        public int AddAction(int action) => Step("action " + action, action > 0);

        public int SetObjectFlags(int daclProtected, int saclProtected, bool daclResetChildObjects, bool saclResetChildObjects) =>
            Step(string.Format("flags dacl={0} sacl={1} resetDacl={2} resetSacl={3}", daclProtected, saclProtected, daclResetChildObjects, saclResetChildObjects), true);

        public int Run()
        {
            if (objectName == null) return 1;
            File.AppendAllLines(Environment.GetEnvironmentVariable("SETACL_LOG") ?? "SetACL.log",
                new[] { DateTime.Now.ToString("s") + " would set: " + string.Join("; ", steps) });
            steps.Clear();
            return 0;
        }

        private int Step(string step, bool valid)
        {
            if (!valid) return 1;
            steps.Add(step);
            return 0;
        }
    }
}
