/*
 * Shared string constants: property keys, the first range suffix, and the zero prefixes
 * ManageNumberRange uses to pad numbers to four digits.
 */
namespace obvoTix.School.Exam.Classes
{
    internal class WorkspacesConstants
    {
        internal const string SiteUrlKey = "SiteCollectionUrlKey";
        internal const string WebUrlKey = "WebUrlKey";
        internal const string CreateRootSiteKey = "CreateRootSite";

        internal const string RangeNumberStartSequence = "/0001";
        internal const string ForwardSlash = "/";
        internal const string RangeNumber000 = "000";
        internal const string RangeNumber00 = "00";
        internal const string RangeNumber0 = "0";
    }
}
