<%@ Page Language="C#" Inherits="obvoTix.School.PasswordChanger.Layouts.obvoTix.School.PasswordChanger.ManagePasswords, obvoTix.School.PasswordChanger" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The system accounts' passwords, one tab per group of UserAccounts.xml (?index=&groupName=). The grid is rebuilt on every request, so it keeps no view state. --%>
<html>
<head runat="server"><title>Kennwörter</title></head>
<body>
    <form runat="server">
        <SharePoint:FormDigest ID="FormDigest1" runat="server" />
        <asp:Menu ID="mTab" runat="server" Orientation="Horizontal" OnMenuItemClick="mTab_MenuItemClick" />
        <asp:GridView ID="csvOutPut" runat="server" AutoGenerateColumns="false" EnableViewState="false" />
    </form>
</body>
</html>
