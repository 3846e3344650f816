<%@ Page Language="C#" Inherits="obvoTix.School.SPRibbon.Layouts.obvoTix.School.SPRibbon.LogResults, obvoTix.School.SPRibbon" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The log page; its code-behind only lets members of the four admin groups in. --%>
<html>
<head runat="server"><title>Log-Files</title></head>
<body>
    <form runat="server">
        <SharePoint:FormDigest ID="FormDigest1" runat="server" />
    </form>
</body>
</html>
