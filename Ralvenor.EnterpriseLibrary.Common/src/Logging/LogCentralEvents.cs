using System;

namespace Ralvenor.EnterpriseLibrary.Logging
{
	/// <summary>
	/// Returns the path of the configuration file the logging reads, or an empty string when the
	/// handler knows none.
	/// </summary>
	public delegate string LogCentralFindConfigurationFilePathEventHandler(object sender);

	/// <summary>
	/// Lets a handler add text to a log entry before it is written.
	/// </summary>
	public delegate void LogCentralRequestMoreInformationEventHandler(object sender, LogCentralRequestMoreInformationEventArgs e);

	public class LogCentralRequestMoreInformationEventArgs : EventArgs
	{
		private readonly LogType type;

		public LogCentralRequestMoreInformationEventArgs(LogType type)
		{
			this.type = type;
		}

		/// <summary>The type of the entry being written.</summary>
		public LogType Type
		{
			get { return this.type; }
		}

		/// <summary>Text written after the entry's own text; null or empty adds nothing.</summary>
		public string MoreInformationMessage { get; set; }
	}
}
