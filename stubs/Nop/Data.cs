// Stand-in for nopCommerce's Nop.Data: the repository and the migration helpers the Billdesk plugin uses.
using System.Globalization;
using System.Linq.Expressions;
using FluentMigrator;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        Task<TEntity> GetByIdAsync(int? id, Func<IStaticCacheManager, CacheKey> getCacheKey = null);
        Task InsertAsync(TEntity entity);
        Task UpdateAsync(TEntity entity);
        IQueryable<TEntity> Table { get; }
    }
}

namespace System.Linq
{
    public static class AsyncIQueryableExtensions
    {
        public static Task<TSource> FirstAsync<TSource>(this IQueryable<TSource> source, Expression<Func<TSource, bool>> predicate) =>
            LinqToDB.Async.AsyncExtensions.FirstAsync(source, predicate);
    }
}

namespace Nop.Data.Mapping
{
    public static class NameCompatibilityManager
    {
        public static string GetTableName(Type type) => type.Name;
    }
}

namespace Nop.Data.Mapping.Builders
{
    public abstract class NopEntityBuilder<TEntity> where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Migrations
{
    public enum MigrationProcessType
    {
        NoMatter,
        Installation,
        Update
    }

    public class NopMigrationAttribute : MigrationAttribute
    {
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", CultureInfo.InvariantCulture).Ticks, description)
        {
        }
    }
}

namespace Nop.Data.Extensions
{
    public static class FluentMigratorExtensions
    {
        /// <summary>
        /// Creates the entity's table with the columns its NopEntityBuilder maps
        /// </summary>
        public static void TableFor<TEntity>(this ICreateExpressionRoot expressionRoot) where TEntity : BaseEntity
        {
            var table = (CreateTableExpressionBuilder)expressionRoot.Table(NameCompatibilityManager.GetTableName(typeof(TEntity)));
            var builderType = typeof(TEntity).Assembly.GetTypes().First(t => !t.IsAbstract && typeof(NopEntityBuilder<TEntity>).IsAssignableFrom(t));
            ((NopEntityBuilder<TEntity>)Activator.CreateInstance(builderType)).MapEntity(table);
        }
    }
}
