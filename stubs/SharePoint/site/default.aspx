<%@ Page Language="C#" Inherits="Microsoft.SharePoint.WebPartPages.WebPartPage, Microsoft.SharePoint" %>
<%-- Every web's default.aspx (the stand-in's module serves it here): the page's stored web parts. --%>
<html>
<body>
    <form runat="server"></form>
</body>
</html>
