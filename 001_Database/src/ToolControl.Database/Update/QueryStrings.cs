namespace ToolControl.Database.Update
{
    public static class QueryStrings
    {
        /// <summary>
        /// Next id below the ids the service hands out (TableCreation.LOCAL_RESERVED_ID_LIMIT)
        /// </summary>
        public static string NextAvailableLocalizedIDQuery(string table, string idColumnName)
        {
            return $"SELECT COALESCE(MAX({idColumnName}), 0) + 1 FROM {table} WHERE {idColumnName} < {TableCreation.LOCAL_RESERVED_ID_LIMIT}";
        }
    }
}
