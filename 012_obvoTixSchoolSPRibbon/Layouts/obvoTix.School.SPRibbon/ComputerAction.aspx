<%@ Page Language="C#" Inherits="obvoTix.School.SPRibbon.Layouts.ComputerAction, obvoTix.School.SPRibbon" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%-- Runs the action ?act= on the selected computers or rooms (?ids=); ?act=Sync imports the computers. --%>
<html>
<head runat="server"><title>Computeraktion</title></head>
<body>
    <form runat="server">
        <WebPartPages:AllowFraming ID="AllowFraming1" runat="server" />
    </form>
</body>
</html>
