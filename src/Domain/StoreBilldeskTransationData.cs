/*
 * Entity row linking a store order id to the gateway order and transaction ids, with currency,
 * amount and date kept as strings, plus a refund transaction id.
 */
using Nop.Core;
namespace Nop.Plugin.Payments.Billdesk.Domain
{
    public class StoreBilldeskTransationData : BaseEntity
    {
        public int noporderid { get; set; }
        public string orderid { get; set; }
        public string transactionid { get; set; }
        public string currency { get; set; }
        public string amount { get; set; }
        public string transaction_date { get; set; }
        public string refund_transactionid { get; set; }
    }
}
