/*
 * Serves two GET endpoints that fetch recharge records for an id, filtered by optional start and
 * end dates and record limits, by calling a new Finance instance on each request. On success the
 * list goes under data with code 1. Any exception is logged with every input and answered with
 * code 0 and a SYSTEM_ERROR description.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web.Http;
using TeldaTo.Xian.LogManager;
using wxWebAPI.Filters;
using Common;
using WxPayAPI.Models;

namespace WxPayAPI
{
    [OptionsFilter]
    public class FinanceController : ApiController
    {
        [HttpGet]
        [HttpOptions]
        public JObject GetRechargeRecord(string id, DateTime? start = null, DateTime? end = null, int recordMin = 0, int recordMax = int.MaxValue)
        {
            JObject result = new JObject();
            try
            {
                Finance finance = new Finance();
                // Every filter is passed on unchanged. With the defaults the dates are null and
                // the record range runs from 0 to int.MaxValue.
                List<RechargeRecord> records = finance.GetRechargeRecord(id, start, end, recordMin, recordMax);
                result.Add("code", 1);
                result.Add("data", JToken.FromObject(records));
            }
            catch (Exception err)
            {
                string log = string.Format("FinanceController - GetCardRechargeRecord Error, id={0}, start={1}, end ={2}, ", id, start, end) +
                    string.Format("recordMin={0}, recordMax={1}", recordMin, recordMax);
                LogEvent.WebAPILoger.Error(log, err);
                // If serializing the records throws after code 1 was added, this clears it, so the
                // Add of code 0 below does not fail on a duplicate key.
                result.RemoveAll();
                result.Add("code", 0);
                result.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return result;
        }

        [HttpGet]
        [HttpOptions]
        public JObject GetCardRechargeRecord(string id, DateTime? start = null, DateTime? end = null, int recordMin = 0, int recordMax = int.MaxValue, string orderby = "recordtime", bool desc = true)
        {
            JObject result = new JObject();
            try
            {
                Finance finance = new Finance();
                // Works like GetRechargeRecord but also passes on a sort column and direction,
                // which default to recordtime, descending.
                List<RechargeRecordCard> records = finance.GetCardRechargeRecord(id, start, end, recordMin, recordMax, orderby, desc);
                result.Add("code", 1);
                result.Add("data", JToken.FromObject(records));
            }
            catch (Exception err)
            {
                string log = string.Format("FinanceController - GetCardRechargeRecord Error, id={0}, start={1}, end ={2}, ", id, start, end) +
                    string.Format("recordMin={0}, recordMax={1}, orderby={2}, desc={3}", recordMin, recordMax, orderby, desc);
                LogEvent.WebAPILoger.Error(log, err);
                // Clears any partly built result before the failure fields are added, as in
                // GetRechargeRecord.
                result.RemoveAll();
                result.Add("code", 0);
                result.Add("error", ErrorDesc.SYSTEM_ERROR);
            }
            return result;
        }
    }
}
