/*
 * Exposes car position lookups over GET and OPTIONS. Each action builds a fresh
 * business.CarPosition, passes iemi through, and returns its JObject. On any exception it logs the
 * error and returns an empty JObject instead.
 */
using Newtonsoft;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Web.Http;
using static TeldaTo.Xian.LogManager.LogEvent;

namespace wxWebAPI.Controllers
{
    public class CarPositionController : ApiController
    {
        [HttpGet(), HttpOptions()]
        public JObject GetRealPosition(string iemi)
        {
            JObject result;
            try
            {
                var carPosition = new business.CarPosition();
                result = carPosition.GetRealPosition(iemi);

            }
            catch(Exception Ex)
            {
                // The failure is logged and swallowed, so callers get an empty object rather than
                // an error status.
                WebAPILoger.Error(Ex);
                result = new JObject();
            }

            return result;
        }

        [HttpGet(), HttpOptions()]
        public JObject GetHistoryPosition(string iemi, DateTime startTime)
        {

            JObject result;
            try
            {
                var carPosition = new business.CarPosition();
                result = carPosition.GetHistoryPosition(iemi, startTime);
            }
            catch (Exception Ex)
            {
                // This is the same fallback as GetRealPosition: log the error, then return {}.
                WebAPILoger.Error(Ex);
                result = new JObject();
            }
            
            return result;
        }
    }
}
