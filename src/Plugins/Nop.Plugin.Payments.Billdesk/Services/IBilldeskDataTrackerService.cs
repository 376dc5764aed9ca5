/*
 * Declares async storage of BillDesk transaction records, looked up by record id or by order id,
 * with insert and update.
 */
using Nop.Plugin.Payments.Billdesk.Domain;
namespace Nop.Plugin.Payments.Billdesk.Services;

public interface IBilldeskDataTrackerService
{
    Task<StoreBilldeskTransationData> GetByIdBilldeskData(int id);
    Task<StoreBilldeskTransationData> GetByOrderId(int noporderid);
    Task InsertBilldeskData(StoreBilldeskTransationData billdeskdata);
    Task UpdateBilldeskData(StoreBilldeskTransationData billdeskdata);
}
