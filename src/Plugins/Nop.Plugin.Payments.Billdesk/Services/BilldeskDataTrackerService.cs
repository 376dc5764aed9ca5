/*
 * Stores and reads, through one repository, the gateway transaction rows that link a nopCommerce
 * order id to its Billdesk order, transaction and refund ids.
 */
using Nop.Core.Caching;
using Nop.Data;
using Nop.Plugin.Payments.Billdesk.Domain;
namespace Nop.Plugin.Payments.Billdesk.Services;

public class BilldeskDataTrackerService : IBilldeskDataTrackerService
{
    private readonly IRepository<StoreBilldeskTransationData> _storeBilldeskRepository;
    public BilldeskDataTrackerService(IRepository<StoreBilldeskTransationData> storeBilldeskRepository)
    {
        _storeBilldeskRepository = storeBilldeskRepository;
    }
    public virtual async Task<StoreBilldeskTransationData> GetByIdBilldeskData(int id)
    {
        return await _storeBilldeskRepository.GetByIdAsync(id, cache => default);
    }
    public virtual async Task<StoreBilldeskTransationData> GetByOrderId(int noporderid)
    {
        // Picks the row with the highest Id for the order, so the newest record wins; FirstAsync
        // throws when no row matches and does not return null.
        return await _storeBilldeskRepository.Table.OrderByDescending(t => t.Id).FirstAsync(t => (t.noporderid == noporderid));
    }
    public virtual async Task InsertBilldeskData(StoreBilldeskTransationData billdeskdata)
    {
        await _storeBilldeskRepository.InsertAsync(billdeskdata);
    }

    public virtual async Task UpdateBilldeskData(StoreBilldeskTransationData billdeskdata)
    {
        await _storeBilldeskRepository.UpdateAsync(billdeskdata);
    }
}
