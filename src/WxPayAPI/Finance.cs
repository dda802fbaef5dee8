/*
 * Builds card recharge histories from the cardlog table for a customer id or card-id prefix. Both
 * public methods pass the same id to GetCardLog, as the customer id and, via LikePrefix, as the
 * card prefix. GetCardLog assembles the SQL with a record range, a fixed type of 1 and optional
 * date bounds and ordering. Each row is then mapped to a record labelled 电卡. GetRechargeRecord
 * sorts by recordtime, newest first; GetCardRechargeRecord takes the sort column and direction
 * from the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Dapper;
using System.Data.SqlClient;
using wxWebAPI.Common;
using WxPayAPI.Models;


namespace WxPayAPI
{
    public class Finance
    {

        public List<RechargeRecord> GetRechargeRecord(string id, DateTime? start, DateTime? end, int recordMin, int recordMax)
        {
            List<RechargeRecord> recordList = new List<RechargeRecord>();

            IEnumerable<CardLog> cardLogs = new List<CardLog>();
            cardLogs = GetCardLog(LikePrefix(id), id, start, end, recordMin, recordMax, 1, "recordtime", true);
            foreach (CardLog cardLog in cardLogs)
            {
                recordList.Add(new RechargeRecord(cardLog.id, cardLog.customerid, cardLog.record, cardLog.recordtime, "电卡", cardLog.cardid));
            }

            return recordList;
        }

        public List<RechargeRecordCard> GetCardRechargeRecord(string id, DateTime? start, DateTime? end, int recordMin, int recordMax, string orderby, bool desc)
        {
            List<RechargeRecordCard> recordList = new List<RechargeRecordCard>();
            IEnumerable<CardLog> cardLogs = new List<CardLog>();
            cardLogs = GetCardLog(LikePrefix(id), id, start, end, recordMin, recordMax, 1, orderby, desc);
            foreach (CardLog cardLog in cardLogs)
            {
                recordList.Add(new RechargeRecordCard(cardLog.id, cardLog.cardid, cardLog.customerid, cardLog.record, cardLog.recordtime, "电卡", cardLog.cardid));
            }

            return recordList;
        }

        private IEnumerable<CardLog> GetCardLog(string cardid, string customerid, DateTime? start, DateTime? end, int recordMin, int recordMax, int type, string orderby, bool desc)
        {
            IEnumerable<CardLog> cardLog = new List<CardLog>();

            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                DynamicParameters parameters = new DynamicParameters();
                parameters.Add("customerid", customerid);
                parameters.Add("cardid", cardid);
                // A row matches when its customerid equals the id or its cardid starts with it.
                // recordMin and recordMax form a half-open range: 100 and 500 keep records from
                // 100 up to but not including 500.
                string sql = "SELECT cardlog.* FROM cardlog "
                    + "WHERE (cardlog.customerid IN (SELECT customerid FROM cfg_card WHERE customerid = @customerid) OR cardlog.cardid LIKE @cardid ESCAPE '\\') "
                    + string.Format("AND cardlog.record >= {0} AND cardlog.record < {1} ", recordMin, recordMax)
                    + string.Format("AND cardlog.type = {0} ", type);
                if (start.HasValue)
                {
                    // The start bound is inclusive, as the end date is.
                    sql += "AND cardlog.recordtime >= @start ";
                    parameters.Add("start", start.Value);
                }
                if (end.HasValue)
                {
                    // end is moved one day on and compared with <. With end at midnight of a day,
                    // rows up to just before the next midnight are kept, so the end day is
                    // included.
                    sql += "AND cardlog.recordtime < @end ";
                    parameters.Add("end", end.Value.AddDays(1));
                }
                if (orderby != null)
                {
                    // orderby comes from the caller, so it is bracket-quoted rather than bound.
                    // DESC is added only when a column is given.
                    sql += string.Format("ORDER BY {0} ", QuoteIdentifier(orderby));
                    if (desc)
                    {
                        sql += "DESC";
                    }
                }
                cardLog = conn.Query<CardLog>(sql, parameters);
            }

            return cardLog;
        }

        /// <summary>
        /// The LIKE pattern of the cards whose id starts with id, its wildcards escaped; no card for an empty id.
        /// </summary>
        private static string LikePrefix(string id)
        {
            // e.g. "a_1" becomes "a\_1%", which works with the ESCAPE '\' clause in GetCardLog. A
            // null result makes the LIKE test match no row.
            return string.IsNullOrEmpty(id) ? null : id.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("[", "\\[") + "%";
        }

        private static string QuoteIdentifier(string name)
        {
            // Each dotted part is bracketed and its ] doubled, e.g. "c.recordtime" gives
            // "[c].[recordtime]" and "a]b" gives "[a]]b]".
            return string.Join(".", name.Split('.').Select(p => "[" + p.Trim().Replace("]", "]]") + "]"));
        }
    }
}
