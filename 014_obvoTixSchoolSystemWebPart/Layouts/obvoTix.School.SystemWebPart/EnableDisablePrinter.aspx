<%@ Page Language="C#" Inherits="obvoTix.School.SystemWebPart.Layouts.EnableDisablePrinter, obvoTix.School.SystemWebPart" %>
<%-- Allows or denies the printers ?pid=1|2| for ?mode=. --%>
<html><body></body></html>
