namespace obvoTix.Service.AdminService {
    
    /// <summary>
    /// Proxy of SharePoint's central administration web service Admin.asmx; its address is the
    /// application setting obvoTix_Service_AdminService_Admin.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AdminSoap", Namespace="http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class Admin : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public Admin() {
            this.Url = global::obvoTix.Service.Properties.Settings.Default.obvoTix_Service_AdminService_Admin;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/sharepoint/soap/CreateSite", RequestNamespace="http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace="http://schemas.microsoft.com/sharepoint/soap/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CreateSite(string Url, string Title, string Description, int Lcid, string WebTemplate, string OwnerLogin, string OwnerName, string OwnerEmail, string PortalUrl, string PortalName) {
            object[] results = this.Invoke("CreateSite", new object[] {
                        Url,
                        Title,
                        Description,
                        Lcid,
                        WebTemplate,
                        OwnerLogin,
                        OwnerName,
                        OwnerEmail,
                        PortalUrl,
                        PortalName});
            return ((string)(results[0]));
        }
    }
}
