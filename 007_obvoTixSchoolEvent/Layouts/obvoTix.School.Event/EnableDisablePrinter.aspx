<%@ Page Language="C#" Inherits="obvoTix.School.Event.Layouts.obvoTix.School.Event.EnableDisablePrinter, obvoTix.School.Event" %>
<%-- Opened for the printer list with ?mode=Enable|DisableFor{Teachers,Students}&itemids=1|2; its code does the work and sends the browser back to Source. --%>
<html>
<body>
    <form runat="server"></form>
</body>
</html>
