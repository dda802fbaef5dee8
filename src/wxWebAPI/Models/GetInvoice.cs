/*
 * Flat view of one invoice request: title, type strings, state, add time, total fee as a double,
 * company, fetch address, name, refusal answer and phone.
 */
using System;
using System.Web;

namespace wxWebAPI.Models
{
    public class GetInvoice
    {
        public string title { get; set; }

        public string Type { get; set; }

        public string state { get; set; }

        /// <summary>
        /// Written as System.DateTime even though System is imported; both forms name the same
        /// type.
        /// </summary>
        public System.DateTime AddTime { get; set; }

        public double TotalFee { get; set; }

        public string companyID { get; set; }

        public string FetchAddress { get; set; }

        public string InvoiceType { get; set; }

        public string name { get; set; }

        public string RefuseAnswer { get; set; }

        public string Phone { get; set; }
    }
}
