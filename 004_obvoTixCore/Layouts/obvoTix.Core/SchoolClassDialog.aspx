<%@ Page Language="C#" Inherits="obvoTix.Core.Layouts.obvoTix.Core.SchoolClassDialog, obvoTix.Core" %>
<%-- Opened as a dialog (?IsDlg=1): a click on a class commits its id. --%>
<html>
<head runat="server"><title>Klasse auswählen</title></head>
<body>
    <form runat="server">
        <asp:Menu ID="TabNavigation" runat="server" Orientation="Horizontal">
            <Items>
                <asp:MenuItem Text="Klassen" Value="classes" />
            </Items>
        </asp:Menu>
        <asp:TreeView ID="tw_CompleteSchool" runat="server" OnTreeNodeCheckChanged="tw_CompleteSchool_TreeNodeCheckChanged" />
        <asp:Button ID="addschoolclasses" runat="server" Text="Hinzufügen" OnClick="addusers_Click" />
        <asp:Button ID="cancel" runat="server" Text="Abbrechen" OnClick="cancel_Click" />
    </form>
</body>
</html>
