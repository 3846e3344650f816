<%@ Page Language="C#" Inherits="obvoTix.School.Sharing.Layouts.obvoTix.School.Sharing.StartEinsammeln, obvoTix.School.Sharing" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- Opened from "Verteilte Dokumente" with ?listId=<list GUID>&ids=1,2: collects the distributed files. --%>
<html>
<body>
    <form runat="server">
        <SharePoint:FormDigest ID="FormDigest1" runat="server" />
        <asp:Button ID="btn_Okay" runat="server" Text="Einsammeln" OnClick="btn_Okay_Click" />
        <asp:Button ID="btn_Cancel" runat="server" Text="Abbrechen" OnClick="btn_Cancel_Click" />
    </form>
</body>
</html>
