using System.Web.Http;

namespace obvoTix.Service
{
    public static class WebApiConfig
    {
        /// <summary>
        /// The attribute routes of the controllers (no api/ prefix), and the convention routes at
        /// the root: the controllers whose actions take a name ("Students/{name}", "Settings/{Name}")
        /// first, then "DefaultApi" with an id, which CreatedAtRoute names.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute(
                name: "NameApi",
                routeTemplate: "{controller}/{name}",
                defaults: new { name = RouteParameter.Optional },
                constraints: new { controller = "Students|Teachers|Logs|Settings|Jobs" });
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "{controller}/{id}",
                defaults: new { id = RouteParameter.Optional });
        }
    }
}
