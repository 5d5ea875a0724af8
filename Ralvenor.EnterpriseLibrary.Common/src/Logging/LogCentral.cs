using System;
using System.Diagnostics;

namespace Ralvenor.EnterpriseLibrary.Logging
{
	/// <summary>
	/// Entry point of the logging: holds the one current logger and finds the configuration file.
	/// </summary>
	public class LogCentral
	{
		private static readonly Logger current = new Logger();

		/// <summary>
		/// Asked for the configuration file path; the first handler that answers with a non-empty
		/// path wins.
		/// </summary>
		public static event LogCentralFindConfigurationFilePathEventHandler FindConfigurationFilePath;

		public static LogCentral Current
		{
			get { return current; }
		}

		/// <summary>
		/// The configuration file of the logging: the one a FindConfigurationFilePath handler
		/// names, else the application's own configuration file.
		/// </summary>
		public static string ConfigurationFilePath
		{
			get
			{
				LogCentralFindConfigurationFilePathEventHandler handlers = FindConfigurationFilePath;

				if (handlers != null)
				{
					foreach (LogCentralFindConfigurationFilePathEventHandler handler in handlers.GetInvocationList())
					{
						string filePath = handler(current);

						if (!string.IsNullOrEmpty(filePath))
							return filePath;
					}
				}

				return AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			}
		}

		/// <summary>
		/// Writes one entry of the given type to System.Diagnostics.Trace.
		/// </summary>
		public virtual void Write(LogType type, string message)
		{
			Trace.WriteLine(message, type.ToString());
		}
	}
}
