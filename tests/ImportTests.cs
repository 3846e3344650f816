using System;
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

        [Fact]
        public void J009_1_imports_pupils_from_a_delimited_file()
        {
            int school = DirectoryServiceTests.AddItem("Schularten", ("Title", "Schule IMP"), ("Kuerzel", "IMP"));
            int schoolClass = DirectoryServiceTests.AddItem("Klassen", ("Title", "8i"), ("SchulartenLookup", school + ";#Schule IMP"), ("FirewallKategorie", "1;#Schule"), ("RechteLaufwerk", "Schüler lesend und schreibend"));
            var wizard = new SharingTests.Form(Page + "UserImport.aspx?importType=student");
            wizard.Upload(("wSteps$ImportFile", "import.csv", "Lea;Imp\r\nTim;Imp\r\n"), ("wSteps$txt_Delimiter", ";"), ("wSteps$StartNavigationTemplateContainerID$StartNextButton", "Next"));
            wizard.Submit(("__EVENTTARGET", "wSteps$ddl_SchoolType"), ("wSteps$School", "SelectSchool"), ("wSteps$ddl_SchoolType", school.ToString()), ("wSteps$Class", "SelectClass"));
            wizard.Submit(("wSteps$School", "SelectSchool"), ("wSteps$ddl_SchoolType", school.ToString()), ("wSteps$Class", "SelectClass"), ("wSteps$ddl_SchoolClass", schoolClass.ToString()), (Next, "Next"));
            wizard.Submit(("wSteps$ddl_Firstname", "1"), ("wSteps$ddl_Lastname", "2"), ("wSteps$ddl_Username", "0"), ("wSteps$ddl_Password", "0"), ("wSteps$tbPassword", "Import#2026x"),
                ("wSteps$ddl_EMail", "0"), ("wSteps$ddl_UserID", "0"), ("wSteps$ChangePassword", "ChangePasswordNo"), ("wSteps$NeverChangePassword", "NeverChangePasswordNo"), ("wSteps$NeverExpirePassword", "NeverExpirePasswordNo"), (Next, "Next"));
            Assert.Contains("Tim", wizard.Html);
            wizard.Submit(("wSteps$FinishNavigationTemplateContainerID$FinishButton", "Finish"));
            Assert.EndsWith("/_layouts/15/obvoTix.School.SPRibbon/JobQueue.aspx", wizard.Location);
            Assert.Equal("CN=lea.imp,OU=IMP,OU=Schueler,OU=Benutzer" + DirectoryServiceTests.Base, DirectoryServiceTests.Dn("(sAMAccountName=lea.imp)"));
            ServiceTests.Eventually(() => ServiceTests.Attribute("(sAMAccountName=tim.imp)", "department") == "8i");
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
