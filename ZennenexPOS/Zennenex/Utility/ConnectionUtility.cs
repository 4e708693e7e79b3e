namespace Zennenex.Utility
{
    /// <summary>
    /// The database connection string every data-access class opens; the program sets it at start.
    /// </summary>
    public static class ConnectionUtility
    {
        public static string ConnectionString { get; set; }
    }
}
