// Stand-in for the parts of the Web API help page package that 015's Areas/HelpPage files use and
// that no registry serves here (not part of the product; see README): the sample registration
// (TextSample, SetSampleForMediaType) and the help controller, whose page lists the API's routes
// from Web API's ApiExplorer as plain HTML instead of the package's Razor views.
// Compiled into 015, in the namespace the scaffold's files expect.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using System.Web.Mvc;

namespace obvoTix.Service.Areas.HelpPage
{
    public class TextSample
    {
        public TextSample(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public override string ToString() => Text;
    }

    public static class HelpPageConfigurationExtensions
    {
        public static void SetSampleForMediaType(this HttpConfiguration config, object sample, MediaTypeHeaderValue mediaType)
        {
            config.Properties.GetOrAdd("HelpPageSamples", key => new Dictionary<string, object>());
            ((Dictionary<string, object>)config.Properties["HelpPageSamples"])[mediaType.MediaType] = sample;
        }
    }

    public class HelpController : Controller
    {
        public ActionResult Index()
        {
            var page = new StringBuilder("<html><head><title>API</title></head><body><h1>API</h1><table>");
            foreach (var api in GlobalConfiguration.Configuration.Services.GetApiExplorer().ApiDescriptions.OrderBy(a => a.RelativePath))
                page.AppendFormat("<tr><td>{0}</td><td><a href=\"{1}\">{2}</a></td></tr>", api.HttpMethod.Method,
                    Url.Action("Api", new { apiId = api.GetFriendlyId() }), WebUtility.HtmlEncode(api.RelativePath));
            return Content(page.Append("</table></body></html>").ToString(), "text/html");
        }

        public ActionResult Api(string apiId)
        {
            var api = GlobalConfiguration.Configuration.Services.GetApiExplorer().ApiDescriptions.FirstOrDefault(a => a.GetFriendlyId() == apiId);
            if (api == null) return HttpNotFound();
            var page = new StringBuilder().AppendFormat("<html><body><h1>{0} {1}</h1><ul>", api.HttpMethod.Method, WebUtility.HtmlEncode(api.RelativePath));
            foreach (var parameter in api.ParameterDescriptions)
                page.AppendFormat("<li>{0} ({1})</li>", parameter.Name, parameter.Source);
            object samples;
            if (GlobalConfiguration.Configuration.Properties.TryGetValue("HelpPageSamples", out samples))
                foreach (var sample in (Dictionary<string, object>)samples)
                    page.AppendFormat("<li>{0}: {1}</li>", sample.Key, WebUtility.HtmlEncode(sample.Value.ToString()));
            return Content(page.Append("</ul></body></html>").ToString(), "text/html");
        }
    }
}
