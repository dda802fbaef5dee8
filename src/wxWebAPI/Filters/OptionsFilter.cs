/*
 * Action filter that answers OPTIONS requests, matched case-insensitively, with an empty 200
 * response. Setting actionContext.Response stops the action from running, while other methods pass
 * straight through.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;

namespace wxWebAPI.Filters
{
    public class OptionsFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            if (actionContext.Request.Method.Method.ToUpper().Equals("OPTIONS"))
            {
                actionContext.Response = new HttpResponseMessage { StatusCode = HttpStatusCode.OK };
                base.OnActionExecuting(actionContext);
            }
            else
                base.OnActionExecuting(actionContext);
        }
    }
}
