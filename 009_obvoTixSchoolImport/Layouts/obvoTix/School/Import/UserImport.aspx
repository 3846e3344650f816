<%@ Page Language="C#" Inherits="obvoTix.School.Import.Layouts.obvoTix.School.Import.UserImport, obvoTix.School.Import" %>
<%-- ?importType=student|teacher: a delimited file in four steps (file, school and class, columns, preview), then each user to 015. --%>
<html>
<head runat="server"><title>Benutzerimport</title></head>
<body>
    <form runat="server" enctype="multipart/form-data">
        <asp:Label ID="lbl_Status" runat="server" Visible="false" />
        <asp:Menu ID="mTab" runat="server" Orientation="Horizontal" OnMenuItemClick="mTab_MenuItemClick">
            <Items>
                <asp:MenuItem Text="Schüler" Value="0" />
                <asp:MenuItem Text="Lehrer" Value="1" />
                <asp:MenuItem Text="Berichte" Value="2" />
            </Items>
        </asp:Menu>
        <asp:Wizard ID="wSteps" runat="server" OnNextButtonClick="wSteps_NextButtonClick" OnPreviousButtonClick="wSteps_PreviousButtonClick" OnFinishButtonClick="wSteps_SubmitButtonClick">
            <WizardSteps>
                <asp:WizardStep ID="FileUpload" runat="server" Title="Datei">
                    Trennzeichen: <asp:TextBox ID="txt_Delimiter" runat="server" Text=";" />
                    <asp:FileUpload ID="ImportFile" runat="server" />
                    <asp:Button ID="PreviewButton" runat="server" Text="Vorschau" OnClick="firstPreviewButtonClick" />
                    <asp:Label ID="lbl_Preview" runat="server" Text="Vorschau:" Visible="false" />
                    <asp:GridView ID="PreviewGrid" runat="server" Visible="false" />
                </asp:WizardStep>
                <asp:WizardStep ID="Target" runat="server" Title="Ziel">
                    <asp:RadioButton ID="SelectSchool" runat="server" GroupName="School" Text="Schulart auswählen" Checked="true" AutoPostBack="true" />
                    <asp:RadioButton ID="ImportSchool" runat="server" GroupName="School" Text="Schulart aus Datei" AutoPostBack="true" />
                    <asp:RadioButton ID="ManualSchool" runat="server" GroupName="School" Text="Schulart eingeben" AutoPostBack="true" />
                    <asp:DropDownList ID="ddl_SchoolType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="updateSchoolClasses" />
                    <asp:DropDownList ID="ddl_SchoolTypeImport" runat="server" />
                    <asp:TextBox ID="txt_SchoolType" runat="server" />
                    <asp:Panel ID="classPanel" runat="server">
                        <asp:RadioButton ID="SelectClass" runat="server" GroupName="Class" Text="Klasse auswählen" Checked="true" AutoPostBack="true" />
                        <asp:RadioButton ID="ImportClass" runat="server" GroupName="Class" Text="Klasse aus Datei" AutoPostBack="true" />
                        <asp:RadioButton ID="ManualClass" runat="server" GroupName="Class" Text="Klasse eingeben" AutoPostBack="true" />
                        <asp:DropDownList ID="ddl_SchoolClass" runat="server" />
                        <asp:DropDownList ID="ddl_SchoolClassImport" runat="server" />
                        <asp:TextBox ID="txt_Class" runat="server" />
                    </asp:Panel>
                </asp:WizardStep>
                <asp:WizardStep ID="ImportSettings" runat="server" Title="Spalten">
                    Vorname: <asp:DropDownList ID="ddl_Firstname" runat="server" />
                    Nachname: <asp:DropDownList ID="ddl_Lastname" runat="server" />
                    <asp:Panel ID="InitialsPanel" runat="server">Kürzel: <asp:DropDownList ID="ddl_Initials" runat="server" /></asp:Panel>
                    Benutzername: <asp:DropDownList ID="ddl_Username" runat="server" />
                    <asp:CheckBox ID="chk_GenerateUsername" runat="server" Text="Benutzernamen erzeugen" AutoPostBack="true" OnCheckedChanged="CheckGenerateUsername" />
                    Kennwort: <asp:DropDownList ID="ddl_Password" runat="server" />
                    <asp:TextBox ID="tbPassword" runat="server" OnTextChanged="CheckPassword" />
                    E-Mail: <asp:DropDownList ID="ddl_EMail" runat="server" />
                    Schüler-ID: <asp:DropDownList ID="ddl_UserID" runat="server" />
                    Kennwort bei der ersten Anmeldung ändern:
                    <asp:RadioButton ID="ChangePasswordYes" runat="server" GroupName="ChangePassword" Text="Ja" Checked="true" />
                    <asp:RadioButton ID="ChangePasswordNo" runat="server" GroupName="ChangePassword" Text="Nein" />
                    Kennwort nie ändern:
                    <asp:RadioButton ID="NeverChangePasswordYes" runat="server" GroupName="NeverChangePassword" Text="Ja" />
                    <asp:RadioButton ID="NeverChangePasswordNo" runat="server" GroupName="NeverChangePassword" Text="Nein" Checked="true" />
                    Kennwort läuft nie ab:
                    <asp:RadioButton ID="NeverExpirePasswordYes" runat="server" GroupName="NeverExpirePassword" Text="Ja" />
                    <asp:RadioButton ID="NeverExpirePasswordNo" runat="server" GroupName="NeverExpirePassword" Text="Nein" Checked="true" />
                </asp:WizardStep>
                <asp:WizardStep ID="Preview" runat="server" Title="Vorschau">
                    <asp:GridView ID="csvOutPut" runat="server" AllowPaging="true" AutoGenerateEditButton="true"
                        OnRowEditing="csvOutPut_RowEditing" OnRowCancelingEdit="csvOutPut_CancelingEdit" OnRowUpdating="csvOutPut_RowUpdating" OnPageIndexChanging="csvOutPut_PageIndexChanging" />
                </asp:WizardStep>
            </WizardSteps>
        </asp:Wizard>
        <asp:Panel ID="ReportingPanel" runat="server" Visible="false">
            <asp:GridView ID="ReportingGrid" runat="server" />
        </asp:Panel>
    </form>
</body>
</html>
