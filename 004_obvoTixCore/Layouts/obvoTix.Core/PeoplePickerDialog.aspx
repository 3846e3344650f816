<%@ Page Language="C#" Inherits="obvoTix.Core.Layouts.obvoTix.Core.PeoplePickerDialog, obvoTix.Core" %>
<%-- Opened as a dialog from a list form: ?fieldName=&IsDlg=1&viewType=students|teacher|groups; commits the checked names. --%>
<html>
<head runat="server"><title>Personen auswählen</title></head>
<body>
    <form runat="server">
        <asp:Menu ID="TabNavigation" runat="server" Orientation="Horizontal">
            <Items>
                <asp:MenuItem Text="Schüler" Value="students" />
                <asp:MenuItem Text="Lehrer" Value="teacher" />
                <asp:MenuItem Text="Gruppen" Value="groups" NavigateUrl="PeoplePickerDialog.aspx?IsDlg=1&viewType=groups" />
            </Items>
        </asp:Menu>
        <asp:TreeView ID="tw_CompleteSchool" runat="server" ShowCheckBoxes="Leaf" OnTreeNodeCheckChanged="tw_CompleteSchool_TreeNodeCheckChanged" />
        <asp:Button ID="addusers" runat="server" Text="Hinzufügen" OnClick="addusers_Click" />
        <asp:Button ID="cancel" runat="server" Text="Abbrechen" OnClick="cancel_Click" />
    </form>
</body>
</html>
