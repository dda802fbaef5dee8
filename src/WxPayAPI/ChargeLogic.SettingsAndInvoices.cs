/*
 * Records, lists, marks and cancels invoice requests for charging orders, and picks a station's
 * payment channel. A caller's user token is turned into an openid by GetOpenIDByUserToken. That
 * openid, plus a phone held in Redis hash "UserAndPhone" of database 15, decides whose invoice
 * rows are read or deleted. InsertInvoiceIntoDb writes one lco_Invoice row per order group, with
 * the group's order ids joined by commas, and one histroy_order_invoice row per order id.
 * CancleInvoice reads that comma list back to delete both kinds of row, and UpdataOrderState sets
 * state on the same order rows. Most parameter values pass through SqlText, so they are bound as
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using Dapper;
using TeldaTo.Xian.LogManager;
using System.Configuration;
using StackExchange.Redis;
using Newtonsoft.Json;
using RestSharp;
using WxPayAPI.Models;
using Quartz;
using System.Text;
using wxWebAPI.Models;
using System.Data;
using RedisHelp;
using wxWebAPI.Common;
using Newtonsoft.Json.Linq;

namespace WxPayAPI
{
    public partial class ChargeLogic
    {
        /// <summary>
        /// Static initializers run once, when the class is first used; a missing app setting leaves
        /// its field null.
        /// </summary>
        public static string RealDataAPI = System.Configuration.ConfigurationManager.AppSettings["realdataAPI"];
        public static string ControlAPI = System.Configuration.ConfigurationManager.AppSettings["controlAPI"];
        public static string ChargeAPI = System.Configuration.ConfigurationManager.AppSettings["chargeAPI"];
        public static string WXBody = System.Configuration.ConfigurationManager.AppSettings["WXBody"];
        /// <summary>
        /// A missing "RedisExchangeHosts" entry makes ConnectionStrings return null, so reading
        /// ConnectionString throws and the whole class fails to initialise.
        /// </summary>
        public static readonly string RedisConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["RedisExchangeHosts"].ConnectionString;

        /// <summary>
        /// Returns true only when the transaction commits after at least one order group was
        /// written. An empty order list commits nothing and returns false. A failure to create or
        /// open the connection is logged and also gives false.
        /// </summary>
        public bool InsertInvoiceIntoDb(wxWebAPI.Models.Invoice invoice)
        {
            bool result = false;
            int type;
            // The area parts are joined with no separator, e.g. parts "P", "C", "D" become "PCD";
            // a null list stores an empty string.
            StringBuilder PostArea = new StringBuilder();
            if (invoice.PostArea != null)
            {
                foreach (var item in invoice.PostArea)
                {
                    PostArea.Append(item);
                }
            }

            // An unresolved token is not rejected here: SqlText turns a null openid into an empty
            // string for every statement below.
            string openid = GetOpenIDByUserToken(invoice.UserToken);
            
            try
            {
                using (IDbConnection conn = WechatUtility.CreateDBConnection())
                {
                    // BeginTransaction below needs an open connection, so the connection is opened
                    // here unless the factory already opened it.
                    if (conn.State == ConnectionState.Broken || conn.State == ConnectionState.Closed)
                    {
                        conn.Open();
                    }

                    StringBuilder sqli = new StringBuilder();
                    // Saving the address runs outside the invoice transaction and its errors are
                    // logged and swallowed. A saved address therefore stays even if the invoice
                    // insert later rolls back.
                    try
                    {
                        // An empty title skips the address book; a null title is not equal to ""
                        // and still goes through.
                        if (invoice.Title != "")
                        {
                            // The address counts as already saved only when all six fields match.
                            // TaxNumber and PostArea are not compared, so a change to only those
                            // fields adds no new row.
                            string sql1 = "SELECT * FROM lco_InvoiceAddress WHERE UserID=@openid AND PostAddress =@postAddress and email=@email and title=@title and postname =@postName and postphone = @postPhone  ";
                            var invoicePurchaserAddress = conn.Query<InvoicePurchaserAddress>(sql1, new
                            {
                                openid = SqlText(openid),
                                postAddress = SqlText(invoice.PostAddress),
                                email = SqlText(invoice.Email),
                                title = SqlText(invoice.Title),
                                postName = SqlText(invoice.PostName),
                                postPhone = SqlText(invoice.PostPhone)
                            });
                            if (invoicePurchaserAddress.Count() == 0)
                            {
                                sqli.Append("Insert into lco_InvoiceAddress(PostAddress,PostName,UserID,PostPhone,Title,TaxNumber,Email,PostArea)");
                                sqli.Append("values(@postAddress,@postName,@openid,@postPhone,@title,@taxNumber,@email,@postArea)");
                                conn.Execute(sqli.ToString(), new
                                {
                                    postAddress = SqlText(invoice.PostAddress),
                                    postName = SqlText(invoice.PostName),
                                    openid = SqlText(openid),
                                    postPhone = SqlText(invoice.PostPhone),
                                    title = SqlText(invoice.Title),
                                    taxNumber = SqlText(invoice.TaxNumber),
                                    email = SqlText(invoice.Email),
                                    postArea = PostArea.ToString()
                                });
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // sqli is still empty here when the failure came from the select rather
                        // than the insert.
                        LogEvent.WebAPILoger.Error(string.Format("InsertInvoiceIntoDb SQL={0}。", sqli.ToString()), ex);
                    }
                    //开发票 0线上 1车站
                    if (invoice.InvoiceType == Common.InvoiceType.电子)
                    {
                        type = 0;
                    }
                    else
                    {
                        // Any InvoiceType other than 电子 gets 1.
                        type = 1;
                    }
                    //写入开票记录
                    using (IDbTransaction transaction = conn.BeginTransaction())
                    {
                        StringBuilder sb = new StringBuilder();

                        try
                        {

                            // Each element of invoice.order is one group. It gets one lco_Invoice
                            // row with that group's TotalFee and companyID, while all other fields
                            // are copied from the request.
                            foreach (var inv in invoice.order)
                            {
                                // sb is reused per group and cleared first, so after a failure the
                                // logged SQL is the text of the group that was being written.
                                sb.Clear();
                                string[] strarr = inv.orderid.ToArray();
                                // e.g. order ids "O7" and "O9" are stored as "O7,O9" in OrderID;
                                // CancleInvoice splits on this comma.
                                string orderID = string.Join(",", strarr);

                                sb.Append("insert into lco_Invoice(UserID,GoodsName,TotalFee,APPID,Type,Title,TaxNumber,Email,AddressAndPhone,Remark,BankNameAndAccount");
                                sb.Append(",CompanyAddress,PostAddress,PostName,PostPhone,OrderID,InvoiceType,nickname,state,AddTime,companyId) values (@openid,@goodsName,@totalFee");
                                sb.Append(",@appid,@type,@title,@taxNumber,@email,@addressAndPhone");
                                sb.Append(",@remark,@bankNameAndAccount,@companyAddress,@postAddress");
                                sb.Append(",@postName,@postPhone,@orderID,@invoiceType,@nickname,1,@addTime,@companyID)");

                                // state is fixed at 1 in the SQL text. AddTime is DateTime.Now
                                // bound as a string, and CancleInvoice finds the invoice by
                                // equality on this AddTime together with the company id.
                                conn.Execute(sb.ToString(), new
                                {
                                    openid = SqlText(openid),
                                    goodsName = SqlText(invoice.GoodsName),
                                    totalFee = inv.TotalFee,
                                    appid = SqlText(invoice.APPID),
                                    type = SqlText(invoice.Type),
                                    title = SqlText(invoice.Title),
                                    taxNumber = SqlText(invoice.TaxNumber),
                                    email = SqlText(invoice.Email),
                                    addressAndPhone = SqlText(invoice.AddressAndPhone),
                                    remark = SqlText(invoice.Remark),
                                    bankNameAndAccount = SqlText(invoice.BankNameAndAccount),
                                    companyAddress = SqlText(invoice.CompanyAddress),
                                    postAddress = SqlText(invoice.PostAddress),
                                    postName = SqlText(invoice.PostName),
                                    postPhone = SqlText(invoice.PostPhone),
                                    orderID = orderID,
                                    invoiceType = type,
                                    nickname = SqlText(invoice.nickname),
                                    addTime = SqlText(DateTime.Now),
                                    companyID = SqlText(inv.companyID)
                                }, transaction);

                                //更改订单轨迹（设置开票状态）

                                foreach (string item in inv.orderid)
                                {

                                    // One marker row with state 1 is written per order id, inside
                                    // the same transaction as the invoice row.
                                    string updateSql = "insert into  histroy_order_invoice(orderid,state)values(@orderid,1)";
                                    conn.Execute(updateSql, new { orderid = SqlText(item) }, transaction);
                                }

                                // Set inside the loop, so it becomes true only once a group has
                                // been written; the catch below resets it on any failure.
                                result = true;
                            }


                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            // Any failure undoes the invoice rows and order marks of every group,
                            // not just the failing one, and the result is false.
                            result = false;
                            transaction.Rollback();
                            LogEvent.WebAPILoger.Error(string.Format("InsertInvoiceIntoDb  写入数据库失败！（更新history_order_invoice，插入Invoice）Insertsql={0}，openid={1}", sb.ToString(), openid), e);

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when the connection cannot be created or opened, or a transaction cannot
                // begin; result stays false.
                LogEvent.WebAPILoger.Error("数据库连接异常！", e);
            }

            return result;
        }

        /// <summary>
        /// 发票列表
        /// </summary>
        /// <param name="userToken"></param>
        /// <returns></returns>
        public IEnumerable<GetInvoice> GetInvoiceState(string userToken)
        {
            // The phone from this hash lets invoices filed under other openids with the same phone
            // in lco_wxcustomer be listed too.
            RedisHelper rh = new RedisHelper(15, RedisConnectionString);
            string openid = GetOpenIDByUserToken(userToken);
            string phone = rh.HashGetString("UserAndPhone", openid);
            // An expired or unknown token throws instead of returning an empty list.
            if (string.IsNullOrEmpty(openid))
            {
                throw new Exception("Token过期，请重新登陆");
            }
            IEnumerable<GetInvoice> list = new List<GetInvoice>();
            if (openid != null)
            {
                using (IDbConnection conn = WechatUtility.CreateDBConnection())
                {
                    try
                    {

                        // Inner joins drop any invoice whose company has no lco_manufacturer row
                        // (matched on cardInfo) or no role-1 user with denylogin 0. A company with
                        // several such users repeats the invoice once per user. Rows come newest
                        // first.
                        string sql = "select B.name,A.Type,A.Title,A.state,A.AddTime,A.TotalFee,A.CompanyID,A.FetchAddress,A.InvoiceType,A.RefuseAnswer,C.phone " +
                                     " from lco_invoice A,lco_manufacturer B,lco_users C where (A.userid=@openid or A.userid in (select openid from lco_wxcustomer where phone = @phone)) " +
                                     " AND A.CompanyID = b.cardInfo AND C.roleid = 1  AND A.CompanyID = C.CompanyID AND C.denylogin = 0 ORDER BY A.AddTime DESC ";

                        // On a database error the empty list is returned and the error is only
                        // logged.
                        list = conn.Query<GetInvoice>(sql, new { openid = SqlText(openid), phone = SqlText(phone) });

                    }
                    catch (Exception e)
                    {
                        LogEvent.WebAPILoger.Error("GetInvoice  数据库异常。", e);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// 修改对应的订单状态
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public bool UpdataOrderState(string order)
        {
            bool result = false;
            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                try
                {
                    // e.g. "'A1', 'A2',," gives ["A1","A2"]: spaces and single quotes around each
                    // id are removed and empty pieces are dropped. A null input gives an empty
                    // array.
                    string[] orders = (order ?? string.Empty).Split(',')
                        .Select(o => o.Trim().Trim('\''))
                        .Where(o => o.Length > 0)
                        .ToArray();
                    // Dapper expands @orders into one parameter per element. true means at least
                    // one marker row matched.
                    string sql = "update histroy_order_invoice set state = 1 where orderid in @orders";
                    int count = conn.Execute(sql, new { orders });
                    if (count != 0)
                    {
                        result = true;
                    }
                }
                catch (Exception e)
                {
                    LogEvent.WebAPILoger.Error("更新数据库失败  UpdataOrderState", e);
                }
            }
            return result;
        }

        /// <summary>
        /// 查询发票信息
        /// </summary>
        /// <param name="usertoken"></param>
        /// <returns></returns>
        public IEnumerable<InvoicePurchaserAddress> GetInvoiceAddress(string usertoken)
        {
            // Returns every saved address for the token's openid; on a database error the empty
            // list is returned.
            IEnumerable<InvoicePurchaserAddress> list = new List<InvoicePurchaserAddress>();
            string openid = GetOpenIDByUserToken(usertoken);
            using (IDbConnection conn = WechatUtility.CreateDBConnection())
            {
                try
                {
                    string sql = "SELECT * FROM　lco_InvoiceAddress　WHERE userID = @openid";
                    list = conn.Query<InvoicePurchaserAddress>(sql, new { openid = SqlText(openid) });
                }
                catch (Exception e)
                {
                    LogEvent.WebAPILoger.Error("GetInvoiceAddress", e);
                }
            }
            return list;
        }

        /// <summary>
        /// 失效发票
        /// </summary>
        /// <param name="addtime">失效发票添加时间</param>
        /// <returns></returns>
        public bool CancleInvoice(DateTime addtime, string userToken, string companyid)
        {
            // Deletes the lco_Invoice rows matching the owner, AddTime and company, and their
            // order marker rows, in one transaction. Returns true only after commit. Exceptions
            // are not caught and reach the caller.
            bool result = false;
            string openid = GetOpenIDByUserToken(userToken);
            if (string.IsNullOrEmpty(openid))
            {
                return result;
            }
            RedisHelper rh = new RedisHelper(15);
            using (IDbConnection myDaoConnection = wxWebAPI.Common.WechatUtility.CreateDBConnection())
            {
                // Opened explicitly because BeginTransaction needs an open connection.
                myDaoConnection.Open();
                using (IDbTransaction myDaoTransaction = myDaoConnection.BeginTransaction())
                {
                    //先查出对应的订单id，再删除发票记录删除发票对应的订单关系记录
                    IDbCommand myCommand = myDaoConnection.CreateCommand();
                    // One command object serves all three statements. Parameters added once stay
                    // on it, so each statement sees @openid, @phone, @addtime and @companyid.
                    myCommand.Transaction = myDaoTransaction;
                    string phone = rh.HashGetString("UserAndPhone", openid);
                    // An openid of exactly 11 characters is used as the phone value itself, in
                    // place of the Redis lookup.
                    if (openid.Length == 11)
                    {
                        phone = openid;
                    }
                    string selectOrderAndInvoiceIDSql = "SELECT OrderID FROM lco_Invoice WHERE ( UserID=@openid or UserID in (select openid from lco_wxcustomer where phone = @phone)) AND AddTime = @addtime and companyid = @companyid";
                    string deleteInvoiceSql = "DELETE lco_Invoice WHERE( UserID=@openid or UserID in (select openid from lco_wxcustomer where phone = @phone))AND AddTime=@addtime and companyid=@companyid";
                    // Values are bound as strings via SqlText, addtime included, so the match on
                    // AddTime relies on the database converting that text back to a date.
                    AddParameter(myCommand, "@openid", SqlText(openid));
                    AddParameter(myCommand, "@phone", SqlText(phone));
                    AddParameter(myCommand, "@addtime", SqlText(addtime));
                    AddParameter(myCommand, "@companyid", SqlText(companyid));

                    myCommand.CommandText = selectOrderAndInvoiceIDSql;
                    // Only the first matching row's OrderID is read. It holds the comma list
                    // written by InsertInvoiceIntoDb, e.g. "A1,A2" gives two deletes. No row
                    // means no invoice to cancel, and false is returned.
                    string orderid = myCommand.ExecuteScalar()?.ToString();
                    if (orderid == null)
                    {
                        return result;
                    }
                    string[] splitorder = orderid.Split(',');
                    // Added once with an empty value and then overwritten on each pass, so a
                    // single parameter object serves every order id.
                    IDbDataParameter orderParameter = AddParameter(myCommand, "@orderid", string.Empty);
                    for (int i = 0; i <= splitorder.Length - 1; i++)
                    {
                        string deleteOrderInvoiceSql = "DELETE histroy_order_invoice WHERE orderid = @orderid";
                        orderParameter.Value = splitorder[i];
                        myCommand.CommandText = deleteOrderInvoiceSql;
                        myCommand.ExecuteNonQuery();
                    }

                    // Order rows are removed before the invoice rows. Both deletes are in the
                    // transaction, so an exception before Commit leaves neither change committed.
                    myCommand.CommandText = deleteInvoiceSql;
                    myCommand.ExecuteNonQuery();
                    myDaoTransaction.Commit();
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the station from Redis hash "Station" and returns its pay channel. app becomes 小马
        /// only for WeChat stations listed under "xiaoma" in "StationOfApp"; otherwise it stays 领充.
        /// Any exception, e.g. from the Redis read, is logged and yields 微信 with app 领充.
        /// </summary>
        public Common.EnumPayChannel GetPaymentMethod(string stationid, ref Common.EnumPayChannel paychannel,ref Common.EnumAppName app)
        {
            RedisHelper rh = new RedisHelper(15);
            Common.EnumPayChannel result = Common.EnumPayChannel.微信;
            // Set before the lookup, so app is 领充 on every path except the xiaoma case.
            app = Common.EnumAppName.领充;
            try
            {
                Models.LCO_Station chargeStation = rh.HashGet<Models.LCO_Station>("Station", stationid);
                switch (chargeStation.payChannel)
                {
                    case Common.EnumPayChannel.威富通:
                        result = Common.EnumPayChannel.威富通;
                        break;
                    case Common.EnumPayChannel.微信:
                        result = Common.EnumPayChannel.微信;
                        var list = rh.HashGet<List<string>>("StationOfApp", "xiaoma");
                        if (list!=null&&list.Contains(stationid))
                        {
                            app = Common.EnumAppName.小马;
                        }
                        break;
                    case Common.EnumPayChannel.银联商务:
                        result = Common.EnumPayChannel.银联商务;
                        break;
                    // Unknown channels fall back to WeChat.
                    default:
                        result = Common.EnumPayChannel.微信;
                        break;
                }
            }
            catch (Exception ex)
            {
                LogEvent.WebAPILoger.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Convert.ToString uses the current culture for numbers and dates and turns null into an
        /// empty string. A missing value is therefore bound as "" rather than DBNull.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value);
        }

        /// <summary>
        /// Returns the parameter, so a caller can change its Value later and rerun the command, as
        /// CancleInvoice does for each order id.
        /// </summary>
        private static IDbDataParameter AddParameter(IDbCommand command, string name, object value)
        {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
            return parameter;
        }
    }
}
