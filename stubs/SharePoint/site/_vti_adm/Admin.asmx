<%@ WebService Language="C#" Class="Microsoft.SharePoint.SoapServer.Admin, Microsoft.SharePoint" %>
