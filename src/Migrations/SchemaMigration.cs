/*
 * Defines the database schema for the plugin's Billdesk transaction records. On installation, Up
 * creates the StoreBilldeskTransationData table when it does not already exist. Down is empty, so
 * rolling back removes nothing.
 */
using FluentMigrator;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using Nop.Plugin.Payments.Billdesk.Domain;

namespace Nop.Plugin.Payments.Billdesk.Migrations;

/// <summary>
/// Installation process type ties this migration to plugin installation, and the timestamp string
/// identifies it among other migrations.
/// </summary>
[NopMigration("2022/12/03 08:40:55:1687541", "Payments.Billdesk base schema", MigrationProcessType.Installation)]
public class SchemaMigration : MigrationBase
{
    #region Methods

    /// <summary>
    /// Collect the UP migration expressions
    /// </summary>
    public override void Up()
    {
        // The table name comes from NameCompatibilityManager so custom name mappings apply, and
        // the existence check lets a reinstall skip creating a table that is already present.
        if (!Schema.Table(NameCompatibilityManager.GetTableName(typeof(StoreBilldeskTransationData))).Exists())
            Create.TableFor<StoreBilldeskTransationData>();
    }

    /// <summary>
    /// Collects the DOWN migration expressions
    /// </summary>
    public override void Down()
    {
    }

    #endregion
}
