using System.Web.Http;

namespace obvoTix.Service
{
    public static class WebApiConfig
    {
        /// <summary>
        /// The attribute routes of the controllers (no api/ prefix), and the convention route
        /// "DefaultApi" at the root that CreatedAtRoute names; the convention actions take their
        /// id from the path and a name from the path's second form or the query string.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "{controller}/{id}",
                defaults: new { id = RouteParameter.Optional });
        }
    }
}
