using System;
using System.Globalization;

namespace Ralvenor.EnterpriseLibrary.Data
{
	/// <summary>
	/// Helpers for reading database fields and writing SQL literals.
	/// </summary>
	public static class DBHelper
	{
		/// <summary>
		/// Reads a field as text; null and DBNull give null.
		/// </summary>
		/// <param name="value">The text of the field.</param>
		/// <param name="field">The field value of a data row.</param>
		public static void ReadField (out string value, object field)
		{
			value = (field == null || field == DBNull.Value) ? null : Convert.ToString(field, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Formats a date and time as a quoted SQL Server literal, e.g. '2024-03-01T14:05:09.000'.
		/// </summary>
		public static string FormatSqlServerDateAndTime (DateTime dateToFormat)
		{
			return dateToFormat.ToString("\\'yyyy-MM-dd\\THH:mm:ss.fff\\'", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Formats a date as a quoted SQL Server literal, e.g. '20240301'.
		/// </summary>
		public static string FormatSqlServerDateOnly (DateTime dateToFormat)
		{
			return dateToFormat.ToString("\\'yyyyMMdd\\'", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Formats a time of day as a quoted SQL Server literal, e.g. '14:05:09'.
		/// </summary>
		public static string FormatSqlServerTimeOnly (DateTime dateToFormat)
		{
			return dateToFormat.ToString("\\'HH:mm:ss\\'", CultureInfo.InvariantCulture);
		}
	}
}
