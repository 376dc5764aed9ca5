// Stand-in for nopCommerce's Nop.Data: the repository and the migration helpers the Billdesk plugin uses.
using System.Globalization;
using System.Linq.Expressions;
using FluentMigrator;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using LinqToDB.Mapping;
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

    /// <summary>
    /// Repository over the SQLite database the host configures, one connection per scope
    /// </summary>
    public class EntityRepository<TEntity> : IRepository<TEntity>, IDisposable where TEntity : BaseEntity
    {
        private static readonly MappingSchema Mapping = CreateMapping();
        private readonly DataConnection _dataConnection;

        public EntityRepository(DataOptions dataOptions)
        {
            _dataConnection = new DataConnection(dataOptions.UseMappingSchema(Mapping));
        }

        private static MappingSchema CreateMapping()
        {
            var mappingSchema = new MappingSchema();
            new FluentMappingBuilder(mappingSchema).Entity<TEntity>()
                .HasTableName(NameCompatibilityManager.GetTableName(typeof(TEntity)))
                .Property(entity => entity.Id).IsPrimaryKey().IsIdentity()
                .Build();
            return mappingSchema;
        }

        public IQueryable<TEntity> Table => _dataConnection.GetTable<TEntity>();

        /// <summary>
        /// This stub ignores getCacheKey and always queries the database, whereas nopCommerce
        /// caches the entity under that key.
        /// </summary>
        public Task<TEntity> GetByIdAsync(int? id, Func<IStaticCacheManager, CacheKey> getCacheKey = null) =>
            Table.FirstOrDefaultAsync(entity => entity.Id == id);

        public async Task InsertAsync(TEntity entity)
        {
            entity.Id = await _dataConnection.InsertWithInt32IdentityAsync(entity);
        }

        /// <summary>
        /// Unlike nopCommerce, this stub neither rejects a null entity nor publishes an
        /// entity-updated event.
        /// </summary>
        public Task UpdateAsync(TEntity entity) => _dataConnection.UpdateAsync(entity);

        public void Dispose() => _dataConnection.Dispose();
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
        /// <summary>
        /// In this stub targetMigrationProcess is ignored, so every such migration runs on install
        /// and on update alike.
        /// </summary>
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
            // Takes the first non-abstract builder for the entity in the entity's own assembly and
            // throws when there is none.
            var builderType = typeof(TEntity).Assembly.GetTypes().First(t => !t.IsAbstract && typeof(NopEntityBuilder<TEntity>).IsAssignableFrom(t));
            ((NopEntityBuilder<TEntity>)Activator.CreateInstance(builderType)).MapEntity(table);
        }
    }
}
