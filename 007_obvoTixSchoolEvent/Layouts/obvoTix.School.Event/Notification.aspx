<%@ Page Language="C#" Inherits="obvoTix.School.Event.Layouts.obvoTix.School.Event.Notification, obvoTix.School.Event" %>
<%-- The page's code only fills its one text box. --%>
<html>
<body>
    <form runat="server">
        <asp:TextBox ID="textbox" runat="server" />
    </form>
</body>
</html>
