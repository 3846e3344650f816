<%@ Page Language="C#" Inherits="obvoTix.School.SPRibbon.Layouts.StudentAction, obvoTix.School.SPRibbon" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%-- Runs ?act=MCREATEUSER|INETMINON|INETMINOFF on the selected items (?ids=). --%>
<html>
<head runat="server"><title>Schüleraktion</title></head>
<body>
    <form runat="server">
        <WebPartPages:AllowFraming ID="AllowFraming1" runat="server" />
    </form>
</body>
</html>
