/*
 * Holds one schema index as a read-only record of its table, its name and its kind, all set once
 * through the constructor.
 */
namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    /// <summary>
    /// One index of the database schema.
    /// </summary>
    public class SchemaIndexInfo
    {
        /// <inheritdoc />
        public SchemaIndexInfo(string tableName, string indexName, SchemaIndexType indexType)
        {
            TableName = tableName;
            IndexName = indexName;
            IndexType = indexType;
        }

        public string TableName { get; }
        public string IndexName { get; }
        public SchemaIndexType IndexType { get; }

        /// <inheritdoc />
        public override string ToString()
        {
            // Formats as table.index (kind), for example Orders.IX_Date followed by the kind in
            // parentheses; a null name comes out as empty text.
            return TableName + "." + IndexName + " (" + IndexType + ")";
        }
    }
}
