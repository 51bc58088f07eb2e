namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// Where a product's database data comes from.
    /// </summary>
    public enum DatabaseSource
    {
        None,
        JsonFile,
        ProjectDatabase,
        CatalogueDatabase
    }

    public interface IDatabaseSource
    {
        DatabaseSource GetDatabaseSource();
    }

    /// <summary>
    /// How the temporary product database is made: from the product object alone or from a
    /// database file.
    /// </summary>
    public enum TempDatabaseDataSource
    {
        ObjectOnly,
        FromFile
    }

    public interface ITempDatabaseDataSource
    {
        TempDatabaseDataSource GetTempDatabaseDataSource();
    }
}
