using System;
using System.Data;
using System.Text;

namespace Ralvenor.EnterpriseLibrary.Data
{
	/// <summary>
	/// Builds readable text from data objects for traces.
	/// </summary>
	public static class DumpBuilder
	{
		/// <summary>
		/// Dumps a row as "column='value', ..."; a deleted row shows its original values.
		/// </summary>
		/// <param name="row">The row, or null.</param>
		/// <returns>The text, or "(null)".</returns>
		public static string Dump (DataRow row)
		{
			if (row == null)
			{
				return "(null)";
			}
			DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default;
			StringBuilder text = new StringBuilder();
			foreach (DataColumn column in row.Table.Columns)
			{
				if (text.Length > 0)
				{
					text.Append(", ");
				}
				object value = row[column, version];
				text.Append(column.ColumnName).Append('=').Append(value == DBNull.Value ? "NULL" : "'" + value + "'");
			}
			return text.ToString();
		}
	}
}
