<%@ Page Language="C#" Inherits="obvoTix.School.SystemWebPart.Layouts.obvoTix.School.SystemWebPart.ExamManager, obvoTix.School.SystemWebPart" %>
<%-- The exam manager page; its code-behind is empty. --%>
<html><body></body></html>
