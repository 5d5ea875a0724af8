using System;
using System.Diagnostics;
using System.IO;
using System.Configuration;

using Ralvenor.EnterpriseLibrary.Logging;
using Ralvenor.EnterpriseLibrary.Common;

namespace Ralvenor.EnterpriseLibrary.Web.Configuration
{
	/// <summary>
	/// Configuration section read from the "ralvenor.enterpriselibrary.web" element; every
	/// attribute is optional and falls back to the default given in its property definition.
	/// </summary>
	public class LibraryConfiguration: ConfigurationSection
	{
		private static readonly ConfigurationProperty _replaceTildeCompleteFallback =
			new ConfigurationProperty("replaceTildeCompleteFallback", typeof(string),
				"",
				ConfigurationPropertyOptions.None);

		private static readonly ConfigurationProperty _replaceTildeFallback =
			new ConfigurationProperty("replaceTildeFallback", typeof(string),
				"",
				ConfigurationPropertyOptions.None);

		private static readonly ConfigurationProperty _useServerSideViewState =
			new ConfigurationProperty("useServerSideViewState", typeof(bool),
				false,
				ConfigurationPropertyOptions.None);

		private static readonly ConfigurationProperty _useCustomErrors =
			new ConfigurationProperty("useCustomErrors", typeof(bool),
				false,
				ConfigurationPropertyOptions.None);

		private static ConfigurationPropertyCollection _properties;

		/// <summary>
		/// Get apglobina visas tuo metu aktyvias konfigūracijos parinktis bruožuose
		/// kad kreipinys būtų greitas ir vieningas
		/// </summary>
		public static LibraryConfiguration Current
		{
			get
			{
				// GetSection returns null when no element with this name is declared, so a fresh
				// instance with all defaults is used instead.
				LibraryConfiguration retConfig = (LibraryConfiguration)ConfigurationManager.GetSection("ralvenor.enterpriselibrary.web");

				// Nurodžius sekcijos tekstą, kuris iš hierarchijos nerandamas, grąžina null
				if (retConfig == null)
					retConfig = new LibraryConfiguration();

				return retConfig;
			}
		}

		public String ReplaceTildeCompleteFallback { 
			get { return (String) this["replaceTildeCompleteFallback"]; }
		}

		public String ReplaceTildeFallback { 
			get { return (String) this["replaceTildeFallback"]; }
		}

		public bool UseServerSideViewState { 
			get { return (bool) this["useServerSideViewState"]; }
		}

		public bool UseCustomErrors {
			get { return (bool) this["useCustomErrors"]; }
		}

		/// <summary>
		/// Each construction rebuilds the shared static property collection and runs Initialize
		/// again, which keeps the one pair of logging handlers.
		/// </summary>
		public LibraryConfiguration()
		{
			_properties = new ConfigurationPropertyCollection();
			_properties.Add(_replaceTildeCompleteFallback);
			_properties.Add(_replaceTildeFallback);
			_properties.Add(_useServerSideViewState);
			_properties.Add(_useCustomErrors);

			Initialize();
		}

		protected override ConfigurationPropertyCollection Properties
		{
			get { return _properties; }
		}

		/// <summary>
		/// Initiuoja tuo metu aktyvias konfigūracines parinktis
		/// </summary>
		public void Initialize()
		{
			// Removing each handler first keeps it added once however often this runs.
			LogCentral.FindConfigurationFilePath -= new LogCentralFindConfigurationFilePathEventHandler(LogCentral_FindConfigurationFilePath);
			LogCentral.FindConfigurationFilePath += new LogCentralFindConfigurationFilePathEventHandler(LogCentral_FindConfigurationFilePath);
			((Logger)LogCentral.Current).RequestMoreInformation -= new LogCentralRequestMoreInformationEventHandler(LogCentral_RequestMoreInformationHttp);
			((Logger)LogCentral.Current).RequestMoreInformation += new LogCentralRequestMoreInformationEventHandler(LogCentral_RequestMoreInformationHttp);

			// Turns off the assert dialog on every default trace listener, since a failed
			// Debug.Assert would otherwise try to show a message box inside the web process.
			foreach (TraceListener item in Debug.Listeners)
			{
				if (item is DefaultTraceListener)
				{
					DefaultTraceListener listener = item as DefaultTraceListener;

					bool oldAssertUiEnabled = listener.AssertUiEnabled;
					listener.AssertUiEnabled = false;
					bool newAssertUiEnabled = listener.AssertUiEnabled;
				}
			}
		}

		// ******************** Private metodai ********************

		#region Private metodai

		private static string LogCentral_FindConfigurationFilePath(object sender)
		{
			// Outside a request, for example on a background thread, HttpContext.Current is null,
			// and the empty string returned then tells the caller no file was found.
			if (System.Web.HttpContext.Current != null &&
					System.Web.HttpContext.Current.Server != null && System.Web.HttpContext.Current.Request != null)
			{
				string configurationFilePath = System.Web.HttpContext.Current.Server.MapPath(System.Web.HttpContext.Current.Request.ApplicationPath);
				// Path.Combine keeps a root path from gaining a doubled separator, e.g. "C:\site\"
				// becomes "C:\site\Web.config", with the platform's own directory separator.
				configurationFilePath = Path.Combine(configurationFilePath, "Web.config");

				if (File.Exists(configurationFilePath))
					return configurationFilePath;
				else
					return string.Empty;
			}
			else
				return string.Empty;
		}

		private static void LogCentral_RequestMoreInformationHttp(object sender, LogCentralRequestMoreInformationEventArgs e)
		{
			// Only serious entries carry the web environment details; all other log types are left
			// without extra information.
			if (e.Type == LogType.Error || e.Type == LogType.Failed || e.Type == LogType.Fatal)
				e.MoreInformationMessage = LoggingInformation.WebEnvironment;
		}

		#endregion
	}
}
