/*
 * Puts a new customer, card and card logs straight into SQL and reads them back through the
 * Finance recharge endpoints. Each call of PutCardLog makes fresh ids, so tests do not see each
 * other's rows. The tests cover order, the type filter, prefix search, the record and date bounds,
 * and an unknown sort column.
 */
using System;
using System.Linq;
using Xunit;

namespace wxWebAPI.Tests
{
    public class FinanceTests
    {
        // A customer with one card, its recharge (type 1) log and one log of another type.
        static string PutCardLog(out string card)
        {
            string customer = "c" + Guid.NewGuid().ToString("N").Substring(0, 8);
            card = "9" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Log ids count up from a random start, one per row, keeping them apart from other
            // tests' rows.
            int id = new Random().Next(1, 1000000000);
            Api.Execute("INSERT INTO cfg_card(cardid, customerid) VALUES(@card, @customer)", new { card, customer });
            // Recharges of 500, 3000 and 100 on March 1 to 3, and 800 of type 2 on March 2, which
            // no answer may hold.
            var rows = new[] { (record: 500, day: 1, type: 1), (record: 3000, day: 2, type: 1), (record: 100, day: 3, type: 1), (record: 800, day: 2, type: 2) };
            foreach (var r in rows)
                Api.Execute("INSERT INTO cardlog(id, customerid, cardid, record, recordtime, type) VALUES(@id, @customer, @card, @record, @time, @type)",
                    new { id = id++, customer, card, r.record, time = new DateTime(2026, 3, r.day, 10, 0, 0), r.type });
            return customer;
        }

        [Fact]
        public void RechargeRecordListsTheCustomersRechargesNewestFirst()
        {
            string customer = PutCardLog(out string card);
            // A second card of the same customer with no logs: every row still names the first
            // card as payer.
            Api.Execute("INSERT INTO cfg_card(cardid, customerid) VALUES(@card, @customer)", new { card = "8" + card, customer });
            var data = Api.Get($"Finance/GetRechargeRecord?id={customer}")["data"];
            // Newest first: March 3 (100), March 2 (3000), March 1 (500); the type 2 log of 800 is
            // left out.
            Assert.Equal(new[] { 100, 3000, 500 }, data.Select(r => (int)r["record"]));
            Assert.All(data, r => Assert.Equal(card, (string)r["payer"]));
        }

        [Fact]
        public void CardRechargeRecordFindsTheCardByPrefixOrderedAsAsked()
        {
            PutCardLog(out string card);
            // The first 7 of the card id's 9 characters find it; desc=false sorts by record
            // upwards.
            var data = Api.Get($"Finance/GetCardRechargeRecord?id={card.Substring(0, 7)}&orderby=record&desc=false")["data"];
            Assert.Equal(new[] { 100, 500, 3000 }, data.Select(r => (int)r["record"]));
            Assert.Empty(Api.Get("Finance/GetCardRechargeRecord?id=")["data"]);
        }

        [Fact]
        public void BoundsKeepTheMinimumTheStartInstantAndTheEndDayAndDropTheMaximum()
        {
            string customer = PutCardLog(out _);
            // The minimum of 500 is kept and the maximum of 3000 dropped, so of 100, 500 and 3000
            // only 500 is left.
            var byRecord = Api.Get($"Finance/GetRechargeRecord?id={customer}&recordMin=500&recordMax=3000")["data"];
            Assert.Equal(new[] { 500 }, byRecord.Select(r => (int)r["record"]));
            // start keeps its instant (2026-03-01 10:00), end keeps the whole end day.
            var byDate = Api.Get($"Finance/GetCardRechargeRecord?id={customer}&start=2026-03-01T10:00:00&end=2026-03-02")["data"];
            // The 3000 at 10:00 on March 2 counts within the end day; March 3 falls outside.
            Assert.Equal(new[] { 3000, 500 }, byDate.Select(r => (int)r["record"]));
        }

        [Fact]
        public void UnknownOrderByColumnIsTheErrorEnvelope()
        {
            // An unknown sort column gives code 0 with the error text.
            var answer = Api.Get("Finance/GetCardRechargeRecord?id=x&orderby=nosuchcolumn");
            Assert.Equal(0, (int)answer["code"]);
            Assert.Equal("系统错误", (string)answer["error"]);
        }
    }
}
