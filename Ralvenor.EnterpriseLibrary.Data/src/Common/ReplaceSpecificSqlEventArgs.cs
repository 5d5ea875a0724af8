using System;

namespace Ralvenor.EnterpriseLibrary.Data.Common
{
    /// <summary>
    /// Carries the SQL text of a command about to be sent; a handler may replace it.
    /// </summary>
    public class ReplaceSpecificSqlEventArgs : EventArgs
    {
        /// <inheritdoc />
        public ReplaceSpecificSqlEventArgs(string sql)
        {
            Sql = sql;
        }

        /// <summary>
        /// The SQL text; the value left here after the event is sent.
        /// </summary>
        public string Sql { get; set; }
    }
}
