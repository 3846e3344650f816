<%@ Page Language="C#" Inherits="obvoTix.School.SystemWebPart.Layouts.ScreenShot, obvoTix.School.SystemWebPart" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%-- The screen of the first selected computer (?ids=). --%>
<html>
<head runat="server"><title>Bildschirmfoto</title></head>
<body>
    <form runat="server">
        <WebPartPages:AllowFraming ID="AllowFraming1" runat="server" />
        <asp:Label ID="MessageLabel" runat="server" />
        <asp:Image ID="CaptureImage" runat="server" />
    </form>
</body>
</html>
