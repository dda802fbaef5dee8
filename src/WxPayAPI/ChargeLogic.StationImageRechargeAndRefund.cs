/*
 * Lists a station's jpg images from its folder under the site root, and inserts one app recharge
 * row per call through Dapper.
 */
using Dapper;
using System;
using System.Data;
using System.IO;
using System.Web;
using Common;
using WxPayAPI.Models;
using wxWebAPI.Common;
using static TeldaTo.Xian.LogManager.LogEvent;

namespace WxPayAPI
{
    public partial class ChargeLogic
    {
        /// <summary>
        /// 获取充电站的图片
        /// </summary>
        /// <param name="stationId">电站ID</param>
        /// <returns>~/stationImages/{stationId}/ 下的jpg图片，无目录时返回null</returns>
        internal string[] GetStationImage(string stationId)
        {
            // HttpContext.Current must be set, so this works only inside a web request. The
            // station ID goes straight into the path, e.g. 12 maps to ~/stationImages/12/.
            string folder = HttpContext.Current.Server.MapPath(string.Format("~/stationImages/{0}/", stationId));
            // Directory.GetFiles returns full physical paths, not URLs, and returns an empty array
            // when the folder holds no jpg files.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.jpg") : null;
        }

        /// <summary>
        /// 保存APP用户的充值记录
        /// </summary>
        internal bool SaveRechargeRecord(string loginID, string nickName, string payerID, string userID, int totalFee, string transactionID,
            string outTradeNumber, string timeEnd, EnumPaymentType paymentType)
        {
            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                string sql = @"INSERT INTO app_recharge(loginid, nickname, payerid, userid, fee, transaction_id, out_trade_no, time_end, paymenttype)
                               VALUES(@loginID, @nickName, @payerID, @userID, @totalFee, @transactionID, @outTradeNumber, @timeEnd, @paymentType)";
                // Succeeds only when exactly one row was inserted. The payment type is stored as
                // its integer value.
                return conn.Execute(sql, new { loginID, nickName, payerID, userID, totalFee, transactionID, outTradeNumber, timeEnd, paymentType = (int)paymentType }) == 1;
            }
        }

        /// <summary>
        /// 银商支付宝退款：银联商务的接口不在此版本中，只记录退款请求
        /// </summary>
        private string ALIRefund(WXRefund refundParameter)
        {
            WebAPILoger.Info(string.Format("ALIRefund: 银联商务接口不可用, Out_trade_no={0}, Refund_fee={1}", refundParameter.Out_trade_no, refundParameter.Refund_fee));
            return "";
        }
    }
}
