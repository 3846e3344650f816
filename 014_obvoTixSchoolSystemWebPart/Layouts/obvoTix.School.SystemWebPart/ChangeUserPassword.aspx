<%@ Page Language="C#" Inherits="obvoTix.School.SystemWebPart.Layouts.ChangeUserPassword, obvoTix.School.SystemWebPart" %>
<%-- Sets a new password for one user (?userId=). --%>
<html>
<head runat="server"><title>Kennwort ändern</title></head>
<body>
    <form runat="server">
        <asp:Label ID="lbl_Username" runat="server" />
        <asp:Label ID="lbl_Error" runat="server" />
        <asp:TextBox ID="tb_Password" runat="server" TextMode="Password" />
        <asp:TextBox ID="tb_Password_Retype" runat="server" TextMode="Password" />
        <asp:Button ID="btn_Submit" runat="server" Text="Speichern" OnClick="btn_Submit_Click" />
        <asp:Button ID="btn_Close" runat="server" Text="Schließen" OnClick="btn_Close_Click" />
    </form>
</body>
</html>
