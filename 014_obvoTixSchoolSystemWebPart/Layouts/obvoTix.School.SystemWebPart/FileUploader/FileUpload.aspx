<%@ Page Language="C#" Inherits="obvoTix.School.SystemWebPart.Layouts.obvoTix.School.SystemWebPart.FileUploader.FileUpload, obvoTix.School.SystemWebPart" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The upload page; its code-behind is empty. --%>
<html>
<head runat="server"><title>Datei hochladen</title></head>
<body>
    <form runat="server">
        <SharePoint:ClientPeoplePicker ID="peoplepciker" runat="server" />
    </form>
</body>
</html>
