<%@ Page Language="C#" %>
<%-- The exam portal's welcome page (the feature sets it as the root folder's WelcomePage). --%>
<html>
<body>
    <h1>Klassenarbeiten</h1>
</body>
</html>
