<%@ Page Language="C#" Inherits="obvoTix.School.SPRibbon.Layouts.obvoTix.School.SPRibbon.JobQueue, obvoTix.School.SPRibbon" %>
<%-- The job queue page; its code-behind is empty. --%>
<html>
<head runat="server"><title>JobQueue</title></head>
<body>
    <form runat="server"></form>
</body>
</html>
