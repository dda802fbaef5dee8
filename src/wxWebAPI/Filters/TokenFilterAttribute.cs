/*
 * Authorization filter with an empty override: it never rejects or alters any request.
 */
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Net.Http;

namespace wxWebAPI.Filters
{
    public class TokenFilterAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
        }
    }
}
