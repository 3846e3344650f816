<%@ Page Language="C#" Inherits="obvoTix.School.Import.Layouts.obvoTix.School.Import.ImportResults, obvoTix.School.Import" %>
<%-- The import results page: empty in the first commit (its code has no load logic). --%>
<html>
<head runat="server"><title>Importergebnisse</title></head>
<body>
    <form runat="server"></form>
</body>
</html>
