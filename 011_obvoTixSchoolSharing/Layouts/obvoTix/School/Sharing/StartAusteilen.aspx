<%@ Page Language="C#" Inherits="obvoTix.School.Sharing.Layouts.obvoTix.School.Sharing.StartAusteilen, obvoTix.School.Sharing" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- Opened from a document library with ?listId=<list GUID>&ids=1,2,3: distributes the selected files and folders. --%>
<html>
<body>
    <form runat="server">
        <SharePoint:FormDigest ID="FormDigest1" runat="server" />
        <asp:RadioButtonList ID="ShareMode" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ShareMode_TextChanged">
            <asp:ListItem Text="Austeilen" Value="default" Selected="True" />
            <asp:ListItem Text="Klassenarbeit" Value="exam" />
        </asp:RadioButtonList>
        <asp:CheckBox ID="ShareFileystem" runat="server" Text="Ins Netzlaufwerk" />
        <asp:Panel ID="DefaultMode" runat="server">
            Titel: <asp:TextBox ID="txt_Title" runat="server" />
            <SharePoint:ClientPeoplePicker ID="userPicker" runat="server" />
        </asp:Panel>
        <asp:Panel ID="ExamMode" runat="server" Visible="false">
            <asp:DropDownList ID="ddl_ExamList" runat="server" />
        </asp:Panel>
        <asp:Button ID="StartSharing" runat="server" Text="Austeilen" OnClick="StartSharing_Click" />
        <asp:Button ID="Cancel" runat="server" Text="Abbrechen" OnClick="Cancel_Click" />
    </form>
</body>
</html>
