<%@ Page Language="C#" Inherits="obvoTix.School.SPRibbon.Layouts.obvoTix.School.SPRibbon.UserPasswordReset, obvoTix.School.SPRibbon" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%-- Resets the passwords of all pupils of the selected classes (?ids=). --%>
<html>
<head runat="server"><title>Kennwörter zurücksetzen</title></head>
<body>
    <form runat="server">
        <WebPartPages:AllowFraming ID="AllowFraming1" runat="server" />
        <asp:Panel ID="pnlUserPasswordReset" runat="server">
            <asp:Label ID="lblError" runat="server" />
            <asp:TreeView ID="tvOverview" runat="server" />
            <asp:Label ID="lblDefaultPassword" runat="server" />
            <asp:Label ID="lblPassowrdLabel" runat="server" Text="Neues Kennwort" />
            <asp:TextBox ID="txtNewPasswordInput" runat="server" OnTextChanged="txtNewPasswordInput_TextChanged" />
            <asp:Button ID="btnSubmit" runat="server" Text="Zurücksetzen" OnClick="btnSubmit_Click" />
            <asp:Button ID="btnCancel" runat="server" Text="Abbrechen" OnClick="btnCancel_Click" />
        </asp:Panel>
    </form>
</body>
</html>
