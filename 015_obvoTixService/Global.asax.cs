using System.Data.Entity;
using System.Web.Http;

namespace obvoTix.Service
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            // The schema comes with the databases; EF creates and migrates nothing.
            Database.SetInitializer<Models.ExamContext>(null);
            Database.SetInitializer<Models.MLJobContext>(null);
            Database.SetInitializer<Models.ShareFileContext>(null);
            System.Web.Mvc.AreaRegistration.RegisterAllAreas();
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
