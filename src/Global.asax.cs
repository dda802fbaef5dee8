/*
 * At application start, registers the single Web API route, so the two path segments after api
 * choose the controller class and its action method.
 */
using System.Web;
using System.Web.Http;

namespace wxWebAPI
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(config =>
            {
                // The program's own URLs have the form .../api/Orders/WXMINAPayNotifyFuwushang.
                config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}");
            });
        }
    }
}
