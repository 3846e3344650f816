// Stand-in for the SharePoint 2013 server object model (not part of the product).
// Workflows: the farm has no workflow templates installed, so a template looked up by name is not found.
using System.Globalization;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowTemplate
    {
    }

    public class SPWorkflowTemplateCollection
    {
        public SPWorkflowTemplate GetTemplateByName(string templateName, CultureInfo fallbackCulture) => null;
    }

    public class SPWorkflowAssociation
    {
        public bool AllowManual { get; set; }

        public bool AutoStartCreate { get; set; }

        public bool AutoStartChange { get; set; }

        public bool Enabled { get; set; }

        public static SPWorkflowAssociation CreateListAssociation(SPWorkflowTemplate template, string name, SPList taskList, SPList historyList) => new SPWorkflowAssociation();
    }

    public class SPWorkflowAssociationCollection
    {
        public SPWorkflowAssociation GetAssociationByName(string name, CultureInfo fallbackCulture) => null;

        public SPWorkflowAssociation Add(SPWorkflowAssociation associationTemplate) => associationTemplate;
    }
}
