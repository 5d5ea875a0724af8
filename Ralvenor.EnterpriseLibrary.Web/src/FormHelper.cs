/*
 * Selects the first DropDownList item whose value matches a given string, with optional
 * case-insensitive matching, and clears the selection of every other item.
 */
using System;

using System.Web.UI.WebControls;
using Ralvenor.EnterpriseLibrary.Common;

namespace Ralvenor.EnterpriseLibrary.Web
{
	public class FormHelper
	{
		public enum CompareCaseKind
		{
			CaseSensitive = 0,
			CaseInsensitive = 1
		}

		public static bool SelectDropDownListByValue(DropDownList list, string value)
		{
			return FormHelper.SelectDropDownListByValue(list, value, FormHelper.CompareCaseKind.CaseSensitive);
		}

		/// <summary>
		/// Returns true when a match was found. A null list or value leaves the selection unchanged
		/// and returns false.
		/// </summary>
		public static bool SelectDropDownListByValue(DropDownList list, string value, FormHelper.CompareCaseKind compareCase)
		{
			bool retVal = false;

			if (list != null && value != null)
			{
				// Iš pradžių suvienodinam raidžių registrą
				if (compareCase == FormHelper.CompareCaseKind.CaseInsensitive)
					value = value.ToLower();

				string tempValue = null;

				foreach (ListItem item in list.Items)
				{
					// Each item value is lowered the same way as the sought value, so "ABC"
					// matches "abc" in case-insensitive mode.
					if (compareCase == FormHelper.CompareCaseKind.CaseInsensitive)
						tempValue = item.Value.ToLower();
					else
						tempValue = item.Value;

					// Pažymim tas reikšmes, kurios sutampa su perduota
					if (tempValue == value && !retVal)
					{
						// Only the first match is selected; a later duplicate falls into the else
						// branch and is cleared, because retVal is already true.
						item.Selected = true;
						retVal = true;
					}
					else
						item.Selected = false;
				}
			}

			return retVal;
		}
	}
}
