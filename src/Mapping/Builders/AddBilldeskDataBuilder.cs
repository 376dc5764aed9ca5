/*
 * Defines the database table for the transaction entity: an identity primary key plus one column
 * per property. The id, order and transaction ids, currency and amount columns are required.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Nop.Plugin.Payments.Billdesk.Domain;
namespace Nop.Plugin.Payments.Billdesk.Mapping.Builders
{
    public class AddBilldeskDataBuilder : NopEntityBuilder<StoreBilldeskTransationData>
    {
        /// <summary>
        /// transaction_date and refund_transactionid get no NotNullable call, unlike the others;
        /// transaction_date is limited to 25 characters.
        /// </summary>
        public override void MapEntity(CreateTableExpressionBuilder table) =>
            table.WithColumn(nameof(StoreBilldeskTransationData.Id)).AsInt32().Identity().PrimaryKey().NotNullable()
                .WithColumn(nameof(StoreBilldeskTransationData.noporderid)).AsInt32().NotNullable()
                .WithColumn(nameof(StoreBilldeskTransationData.orderid)).AsString().NotNullable()
                .WithColumn(nameof(StoreBilldeskTransationData.transactionid)).AsString().NotNullable()
                .WithColumn(nameof(StoreBilldeskTransationData.currency)).AsString().NotNullable()
                .WithColumn(nameof(StoreBilldeskTransationData.amount)).AsString().NotNullable()
                .WithColumn(nameof(StoreBilldeskTransationData.transaction_date)).AsString(25)
                .WithColumn(nameof(StoreBilldeskTransationData.refund_transactionid)).AsString();
                    
    }
}
