<%@ Page Language="C#" Inherits="obvoTix.School.SystemWebPart.Layouts.obvoTix.School.SystemWebPart.ManageProjectMembers, obvoTix.School.SystemWebPart" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The members of the project ?pid=. --%>
<html>
<head runat="server"><title>Projektteilnehmer</title></head>
<body>
    <form runat="server">
        <asp:Label ID="messageLabel" runat="server" Visible="false" />
        <SharePoint:ClientPeoplePicker ID="manageMembers" runat="server" />
        <asp:Button ID="submit" runat="server" Text="Speichern" OnClick="submit_Click" />
        <asp:Button ID="cancel" runat="server" Text="Abbrechen" OnClick="cancel_Click" />
    </form>
</body>
</html>
