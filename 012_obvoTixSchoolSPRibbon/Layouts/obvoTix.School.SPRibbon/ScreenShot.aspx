<%@ Page Language="C#" Inherits="obvoTix.School.SPRibbon.Layouts.ScreenShot, obvoTix.School.SPRibbon" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%-- The screen of the first selected computer (?ids=). --%>
<html>
<head runat="server">
    <title>Bildschirmfoto</title>
    <script type="text/javascript">function CloseWindow() { window.frameElement.commonModalDialogClose(0, null); }</script>
</head>
<body>
    <form runat="server">
        <WebPartPages:AllowFraming ID="AllowFraming1" runat="server" />
        <asp:Image ID="CaptureImage" runat="server" />
    </form>
</body>
</html>
