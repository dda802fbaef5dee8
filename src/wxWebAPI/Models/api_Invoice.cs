/*
 * Models invoice requests. Invoice gathers the requester token, title and tax details, bank and
 * address text, delivery fields and state, and holds a list of invoice groups. Each invoice group
 * pairs a list of order ids with a company id and a total fee. InvoiceOrder keeps orders as a list
 * of dictionaries mapping string keys to WxPayAPI.Models.Order. InvoicePurchaserAddress carries
 * the delivery address, title, tax number and email used when changing where an invoice is sent.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace wxWebAPI.Models
{
    public class Invoice
    {
        public string UserToken { get; set; }
        public string GoodsName { get; set; }
        public string APPID { get; set; }
        /// <summary>
        /// Type and InvoiceType are two separate enums from Common. The global:: prefix makes the
        /// name resolve from the root namespace.
        /// </summary>
        public global::Common.EnumInvoiceType Type { get; set; }
        public string Title { get; set; }
        public string TaxNumber { get; set; }
        public string Email { get; set; }
        public global::Common.InvoiceType InvoiceType { get; set; }
        public string AddressAndPhone { get; set; }
        public string Remark { get; set; }
        public string BankNameAndAccount { get; set; }
        public string CompanyAddress { get; set; }
        /// <summary>
        /// PostArea is a list of strings and stays null until assigned.
        /// </summary>
        public List<string> PostArea { get; set; }
        public string PostAddress { get; set; }
        public string PostName { get; set; }
        public string PostPhone { get; set; }
        public string nickname { get; set; }
        public string state { get; set; }
        public DateTime AddTime { get; set; }
        /// <summary>
        /// order is a list of the lowercase invoice type below, not of this Invoice type; the two
        /// names differ only in case.
        /// </summary>
        public List<invoice> order { get; set; }
        public DateTime EndTime { get; set; }
        public string FetchAddress { get; set; }
        public string RefuseAnswer { get; set; }
    }
    public class invoice
    {
        public List<string> orderid { get; set; }
        public string companyID { get; set; }
        public double TotalFee { get; set; }
    }

    public class InvoiceOrder
    {
        /// <summary>
        /// Each list element is a dictionary, so one entry can hold several string-keyed orders.
        /// </summary>
        public List<Dictionary<string, WxPayAPI.Models.Order>> groupOrder { get; set; }
    }

    /// <summary>
    /// 开通发票更改收货地址
    /// </summary>
    public class InvoicePurchaserAddress
    {
        public string PostAddress { get; set; }
        public string PostPhone { get; set; }
        public string PostName { get; set; }
        public string UserToken { get; set; }
        /// <summary>
        /// 发票抬头
        /// </summary>
        public string title { get; set; }
        public string TaxNumber { get; set; }
        public string Email { get; set; }
    }
}
