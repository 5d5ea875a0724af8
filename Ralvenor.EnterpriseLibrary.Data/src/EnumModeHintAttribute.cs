using System;

namespace Ralvenor.EnterpriseLibrary.Data
{
	/// <summary>
	/// Specifies a mode hint for enumeration types.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
	public sealed class EnumModeHintAttribute : System.Attribute
	{
		private readonly string _textValue;

		/// <summary>
		/// Creates a new instance of the <see cref="EnumModeHintAttribute"/>.
		/// </summary>
		/// <param name="textValue">A text value to look up.</param>
		public EnumModeHintAttribute (string textValue)
		{
			this._textValue = textValue;
		}

		/// <summary>
		/// Gets the specified enumerator value.
		/// </summary>
		/// <param name="value">An <see cref="System.Enum"/> to lookup.</param>
		/// <returns>A string.</returns>
		public static string GetTextValue (System.Enum value)
		{
			// Reflects on the enum's declared field named by value.ToString(); a value that
			// matches no single named member (a combined flags value or an undefined number) finds
			// no field and has no hint.
			var attributes =
			    (EnumModeHintAttribute[])value.GetType().GetField(value.ToString())?.
			                                   GetCustomAttributes(typeof(EnumModeHintAttribute), false);
			if (attributes == null || attributes.Length == 0)
			{
				return null;
			}
			else
			{
				// With AllowMultiple set, a member may carry several hints, but only the first one
				// returned is used here.
				return attributes[0].TextValue;
			}
		}

		/// <summary>
		/// Gets the specified enumerator value.
		/// </summary>
		/// <param name="value">An <see cref="System.Object"/> to lookup.</param>
		/// <returns>A string.</returns>
		private static string getTextValue (object value)
		{
			var attributes =
			    (EnumModeHintAttribute[])value.GetType().GetField(value.ToString()).
			                                   GetCustomAttributes(typeof(EnumModeHintAttribute), false);
			if (attributes.Length == 0)
			{
				return null;
			}
			else
			{
				return attributes[0].TextValue;
			}
		}

		/// <summary>
		/// Converts a string value to the nearest enumerator value.
		/// </summary>
		/// <typeparam name="T">The type of enum to create.</typeparam>
		/// <param name="textValue">A string.</param>
		/// <returns>An <see cref="System.Enum"/>.</returns>
		public static T GetEnum<T> (string textValue)
		{
			if (string.IsNullOrEmpty(textValue))
			{
				return default(T);
			}
			// Returns the first member whose hint matches, ignoring case; members without a hint
			// are skipped, and unmatched or empty text falls back to default(T), the member with
			// value zero.
			foreach (T value in Enum.GetValues(typeof(T)))
			{
				string val2 = getTextValue(value);
				if ((!string.IsNullOrEmpty(val2)) &&
				    string.Compare(val2, textValue, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return value;
				}
			}
			return default(T);
		}

		/// <summary>
		/// Gets the text value.
		/// </summary>
		/// <value>The text value.</value>
		public string TextValue
		{
			get
			{
				return _textValue;
			}
		}
	}
}
