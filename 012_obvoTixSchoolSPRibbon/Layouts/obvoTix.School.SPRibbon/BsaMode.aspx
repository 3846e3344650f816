<%@ Page Language="C#" Inherits="obvoTix.School.SPRibbon.Layouts.BsaMode, obvoTix.School.SPRibbon" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%-- Rooms' pupil self-login mode (?act=BSAON|BSAOFF&ids=): school type and class for switching it on. --%>
<html>
<head runat="server"><title>Benutzerselbstanmeldung</title></head>
<body>
    <form runat="server">
        <WebPartPages:AllowFraming ID="AllowFraming1" runat="server" />
        <asp:Table ID="Table1" runat="server">
            <asp:TableRow ID="schoolTypeRow" runat="server">
                <asp:TableCell ID="firstcell" runat="server">
                    <asp:Label ID="schoolTypeLable" runat="server" Text="Schulart" />
                    <asp:DropDownList ID="dropdownSchoolType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="dropdownClass_OnSelectedIndexChanged" />
                </asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="classRow" runat="server">
                <asp:TableCell ID="classCell" runat="server">
                    <asp:Label ID="classLable" runat="server" Text="Klasse" />
                    <asp:DropDownList ID="dropdownClass" runat="server" />
                </asp:TableCell>
            </asp:TableRow>
            <asp:TableRow ID="buttonRow" runat="server">
                <asp:TableCell ID="buttonActivateCell" runat="server"><asp:Button ID="buttonActivate" runat="server" Text="Aktivieren" OnClick="buttonActivate_Click" /></asp:TableCell>
                <asp:TableCell ID="buttonCancelCell" runat="server"><asp:Button ID="buttonCancel" runat="server" Text="Abbrechen" OnClick="buttonCancel_Click" /></asp:TableCell>
            </asp:TableRow>
        </asp:Table>
        <asp:Label ID="_hidden" runat="server" Visible="false" />
    </form>
</body>
</html>
