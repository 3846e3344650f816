/*
 * Registers the HelpPage MVC area. It routes "Help/{action}/{apiId}" to the Help controller, using
 * Index as the default action and leaving apiId optional, and then applies the HelpPageConfig
 * settings to the global Web API configuration.
 */
using System.Web.Mvc;
using System.Web.Http;

namespace obvoTix.Service.Areas.HelpPage
{
    public class HelpPageAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "HelpPage";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "HelpPage_Default",
                "Help/{action}/{apiId}",
                new { controller = "Help", action = "Index", apiId = UrlParameter.Optional });

            HelpPageConfig.Register(GlobalConfiguration.Configuration);
        }
    }
}
