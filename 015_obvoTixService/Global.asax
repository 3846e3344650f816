<%@ Application Codebehind="Global.asax.cs" Inherits="obvoTix.Service.WebApiApplication" Language="C#" %>
