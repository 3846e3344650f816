<%@ Page Language="C#" Inherits="obvoTix.School.SystemWebPart.Layouts.ComputerAction, obvoTix.School.SystemWebPart" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%-- Runs the action ?act= on the selected computers or rooms (?ids=). --%>
<html>
<head runat="server"><title>Computeraktion</title></head>
<body>
    <form runat="server">
        <WebPartPages:AllowFraming ID="AllowFraming1" runat="server" />
    </form>
</body>
</html>
