using System;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Xunit;

namespace Tests
{
    // 009's import wizard on the school console, served by the SharePoint stand-in's site and stepped
    // through like a browser does (the file uploaded, school and class picked, columns mapped); the
    // pupils go to 015, which makes their accounts.
    public class ImportTests
    {
        const string Page = "https://intranet.example/schulkonsole/_layouts/15/obvoTix/School/Import/";
        const string Next = "wSteps$StepNavigationTemplateContainerID$StepNextButton";

        // A school type and a class of it, added through the lists as the console adds them (007's receivers
        // active), and pupils imported into them from lines "first;last", step by step; the class is
        // picked from the wizard's drop-down.
        static SharingTests.Form ImportPupils(string school, string schoolClass, string lines)
        {
            SPListItem klass;
            using (new EventTests()) klass = EventTests.Class(school, schoolClass);
            string type = new SPFieldLookupValue(klass["SchulartenLookup"].ToString()).LookupId.ToString();
            var wizard = new SharingTests.Form(Page + "UserImport.aspx?importType=student");
            wizard.Upload(("wSteps$ImportFile", "import.csv", lines), ("wSteps$txt_Delimiter", ";"), ("wSteps$StartNavigationTemplateContainerID$StartNextButton", "Next"));
            wizard.Submit(("__EVENTTARGET", "wSteps$ddl_SchoolType"), ("wSteps$School", "SelectSchool"), ("wSteps$ddl_SchoolType", type), ("wSteps$Class", "SelectClass"));
            string id = Regex.Match(wizard.Html, "<option value=\"(\\d+)\">" + schoolClass + "</option>").Groups[1].Value;
            Assert.Equal(klass.ID.ToString(), id);
            wizard.Submit(("wSteps$School", "SelectSchool"), ("wSteps$ddl_SchoolType", type), ("wSteps$Class", "SelectClass"), ("wSteps$ddl_SchoolClass", id), (Next, "Next"));
            wizard.Submit(("wSteps$ddl_Firstname", "1"), ("wSteps$ddl_Lastname", "2"), ("wSteps$ddl_Username", "0"), ("wSteps$ddl_Password", "0"), ("wSteps$tbPassword", "Import#2026x"),
                ("wSteps$ddl_EMail", "0"), ("wSteps$ddl_UserID", "0"), ("wSteps$ChangePassword", "ChangePasswordNo"), ("wSteps$NeverChangePassword", "NeverChangePasswordNo"), ("wSteps$NeverExpirePassword", "NeverExpirePasswordNo"), (Next, "Next"));
            Assert.Contains(lines.Split(';')[0], wizard.Html);
            return wizard.Submit(("wSteps$FinishNavigationTemplateContainerID$FinishButton", "Finish"));
        }

        [Fact]
        public void J009_1_imports_pupils_from_a_delimited_file()
        {
            Assert.EndsWith("/_layouts/15/obvoTix.School.SPRibbon/JobQueue.aspx", ImportPupils("IMP", "8i", "Lea;Imp\r\nTim;Imp\r\n").Location);
            Assert.Equal("CN=lea.imp,OU=IMP,OU=Schueler,OU=Benutzer" + DirectoryServiceTests.Base, DirectoryServiceTests.Dn("(sAMAccountName=lea.imp)"));
            ServiceTests.Eventually(() => ServiceTests.Attribute("(sAMAccountName=tim.imp)", "department") == "8i");
        }

        [Fact]
        public void J009_2_reports_the_imported_pupils()
        {
            ImportPupils("REP", "8r", "Ina;Rep\r\n");
            string report = new SharingTests.Form(Page + "UserImport.aspx?importType=reporting").Html;
            Assert.Contains("import.csv", report);
            Assert.Contains("<td>Ina</td><td>Rep</td><td>8r</td>", report);
        }

        [Fact]
        public void J009_1_asks_for_a_file_before_the_next_step()
        {
            var wizard = new SharingTests.Form(Page + "UserImport.aspx?importType=teacher");
            Assert.Contains("Bitte geben Sie eine Datei an!", wizard.Submit(("wSteps$StartNavigationTemplateContainerID$StartNextButton", "Next")).Html);
        }

        [Fact]
        public void J009_3_shows_the_import_results_page()
        {
            Assert.Contains("<title>", new SharingTests.Form(Page + "ImportResults.aspx").Html);
        }
    }
}
