/*
 * Builds a multi-line diagnostic text about the current ASP.NET request for logging. The text has
 * sections for the request, the page's view state and the session, with a blank line between
 * sections. WebEnvironment reads HttpContext.Current and calls dnsGetHostEntryName to resolve the
 * client address. It also calls GetSessionContentDetails to list each session entry. Any exception
 * thrown while building the text becomes a one-line message, so callers get a string rather than
 * an exception.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;

namespace Ralvenor.EnterpriseLibrary.Web
{
	/// <summary>
	/// Class for obtaining logging information.
	/// </summary>
	public class LoggingInformation
	{
		/// <summary>Gets web environment text.</summary>
		/// <value>The web environment text.</value>
		/// <remarks>Use this property inside a web application or a web service.</remarks>
		public static string WebEnvironment
		{
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
			get
			{
				try
				{
					string text = string.Empty;

					// Outside a request there is no context, so the result is an empty string.
					if (HttpContext.Current != null)
					{
						text = string.Empty;
						HttpRequest request = HttpContext.Current.Request;

						string userLanguages = null;

						string[] userLanguagesArray = request.UserLanguages;

						// Languages are joined with "; ", so ["en-US", "de"] gives "en-US; de". If
						// the header is absent, or the joined text trims to nothing, the value
						// stays null and prints as "(null)".
						if (userLanguagesArray != null && userLanguagesArray.Length > 0)
						{
							userLanguages = string.Empty;
							userLanguagesArray = request.UserLanguages;

							foreach (string userLanguage in userLanguagesArray)
							{
								if (userLanguages.Length > 0)
								{
									userLanguages += "; ";
								}
								userLanguages += userLanguage;
							}
							userLanguages = userLanguages.Trim();

							if (userLanguages.Length <= 0)
							{
								userLanguages = null;
							}
						}

						// Index {5} is the newline between items and {2} is used twice. Index {3}
						// performs a DNS lookup while the request is being logged.
						string requestEnvironment = string.Format(
							CultureInfo.CurrentCulture,
							"Absolute URI: {0},{5}Referer URI: {1},{5}User host address: {2},{5}Resolved user host address: {3},{5}Lookup user host address: http://geoip.example/geoip.aspx?ip={2} ,{5}User host name: {4},{5}User agent: {6},{5}HTTP method: {7},{5}User languages: {8}.",
							request.Url.AbsoluteUri,
							request.UrlReferrer == null ? "(null)" : request.UrlReferrer.AbsoluteUri,
							request.UserHostAddress ?? "(null)",
							request.UserHostAddress == null ? "(null)" : dnsGetHostEntryName(request.UserHostAddress),
							request.UserHostName ?? "(null)",
							Environment.NewLine,
							request.UserAgent ?? "(null)",
							request.HttpMethod,
							userLanguages ?? "(null)");

						if (text.Length > 0)
						{
							text = text + Environment.NewLine;
						}

						text = text + requestEnvironment;

						Page page = HttpContext.Current.Handler as Page;

						if (page != null)
						{
							string viewStateUserKey = page.ViewStateUserKey;

							// When the page sets no ViewStateUserKey, "__VIEWSTATE" is logged as the
							// key; the value is always read from the "__VIEWSTATE" form field.
							if (viewStateUserKey == null || viewStateUserKey.Length <= 0)
							{
								viewStateUserKey = "__VIEWSTATE";
							}

							int valueLength = 0;
							// The value is always read from the "__VIEWSTATE" field, whatever key
							// name was chosen above.
							string viewStateValue = request["__VIEWSTATE"];

							if (viewStateValue != null)
							{
								// The length is taken before truncation, so it reports the full
								// size. For example, 1500 characters logs a length of 1500 but
								// only the first 200 characters plus "... (cut)".
								valueLength = viewStateValue.Length;
							}


							if (viewStateValue != null && viewStateValue.Length > 200)
							{
								viewStateValue = viewStateValue.Substring(0, 200) + "... (cut)";
							}

							string viewStateEnvironment = string.Format(
								CultureInfo.CurrentCulture,
								"View state key: {0}{1}View state value length: {2} characters{1}View state value: {3}.",
								viewStateUserKey,
								Environment.NewLine,
								valueLength,
								viewStateValue ?? "(null)");

							if (text.Length > 0)
							{
								text = text + Environment.NewLine + Environment.NewLine;
							}

							text = text + viewStateEnvironment;
						}

						HttpSessionState session = HttpContext.Current.Session;

						if (session != null)
						{
							string sessionEnvironment = string.Format(
								CultureInfo.CurrentCulture,
								"Session ID: {0}{3}Is new session: {1}{3}Is cookieless session: {2}{3}Session element count: {4}{3}Session mode: {5}{3}Session timeout: {6}.",
								session.SessionID ?? "(null)",
								session.IsNewSession,
								session.IsCookieless,
								Environment.NewLine,
								session.Count,
								session.Mode,
								session.Timeout);

							if (text.Length > 0)
							{
								text = text + Environment.NewLine + Environment.NewLine;
							}

							text = text + sessionEnvironment;
							// The per-entry listing becomes its own section after the session
							// summary, reusing the same variable.
							sessionEnvironment = @"Session content details: " + Environment.NewLine + GetSessionContentDetails();

							if (text.Length > 0)
							{
								text = text + Environment.NewLine + Environment.NewLine;
							}

							text = text + sessionEnvironment;
						}
					}

					return text;
				}
				catch (Exception exception)
				{
					// The property name is hard-coded, so the message still says where the failure
					// happened even when it comes from a helper.
					return
						string.Format(
							@"Exception '{0}' ({1}) inside '{2}'.",
							exception.Message,
							exception.GetType(),
							"Ralvenor.EnterpriseLibrary.Web.LoggingInformation.WebEnvironment");
				}
			}
		}

		/// <summary>
		/// Resolves the address to a host name, returning an empty string for empty input or a
		/// SocketException. Any other exception reaches the catch in WebEnvironment.
		/// </summary>
		private static string dnsGetHostEntryName(string hostName)
		{
			if (string.IsNullOrEmpty(hostName))
			{
				return string.Empty;
			}

			try
			{
				return System.Net.Dns.GetHostEntry(hostName).HostName;
			}
			catch (SocketException)
			{
				return string.Empty;
			}
		}

		private static string GetSessionContentDetails()
		{
			// Reads the session again from the current context, so it depends on being called
			// during a request.
			HttpSessionState session = HttpContext.Current.Session;

			if (session == null)
			{
				return string.Empty;
			}

			string sessionContentkDetails = string.Empty;

			var keys = new System.Collections.Generic.List<string>();

			// Keys are copied into a list first, and the values are then read by key in that
			// order.
			foreach (string key in session.Keys)
			{
				keys.Add(key);
			}

			int i = 1;

			foreach (string key in keys)
			{
				if (sessionContentkDetails.Length > 0)
				{
					sessionContentkDetails += Environment.NewLine;
				}

				object sessionValue = session[key];
				string sessionValueType;
				string sessionValueAsText;

				if (sessionValue == null)
				{
					sessionValueType = string.Empty;
					sessionValueAsText = string.Empty;
				}
				else
				{
					sessionValueType = sessionValue.GetType().FullName;
					sessionValueAsText = sessionValue.ToString();

					// Long values are cut but keep their real length. A 300-character value
					// becomes its first 250 characters plus "... (300 characters)".
					if (sessionValueAsText.Length > 250)
					{
						sessionValueAsText = string.Format("{0}... ({1} characters)", sessionValueAsText.Substring(0, 250), sessionValueAsText.Length);
					}
				}

				// Each entry is numbered from 1 and appears on its own line, for example
				// "[1./'user' ('System.String')]: 'abc'". A null value shows an empty type and
				// empty text.
				sessionContentkDetails +=
					string.Format(
						@"[{0}./'{1}' ('{2}')]: '{3}'",
						i,
						key,
						sessionValueType,
						sessionValueAsText);
				i++;
			}

			// Trimming removes the whitespace at the very start and end of the whole listing.
			return sessionContentkDetails.Trim();
		}
	}
}
