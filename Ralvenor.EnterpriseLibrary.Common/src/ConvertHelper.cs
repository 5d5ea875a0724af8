using System;
using System.Globalization;

namespace Ralvenor.EnterpriseLibrary.Common
{
	/// <summary>
	/// Converts loosely typed values, such as view state or database fields, to plain types.
	/// </summary>
	public static class ConvertHelper
	{
		/// <summary>
		/// Null and DBNull give an empty string.
		/// </summary>
		public static string ToString(object value)
		{
			if (value == null || value == DBNull.Value)
				return string.Empty;

			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public static int ToInt32(object value)
		{
			return ToInt32(value, 0);
		}

		/// <summary>
		/// Returns defaultValue when the value is null, DBNull or not a number.
		/// </summary>
		public static int ToInt32(object value, int defaultValue)
		{
			if (value == null || value == DBNull.Value)
				return defaultValue;

			if (value is int)
				return (int)value;

			try
			{
				return Convert.ToInt32(value, CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				return defaultValue;
			}
			catch (InvalidCastException)
			{
				return defaultValue;
			}
			catch (OverflowException)
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Null, DBNull and text that is not a boolean or a number give false.
		/// </summary>
		public static bool ToBoolean(object value)
		{
			if (value == null || value == DBNull.Value)
				return false;

			if (value is bool)
				return (bool)value;

			bool result;
			if (bool.TryParse(value.ToString(), out result))
				return result;

			return ToInt32(value) != 0;
		}
	}
}
