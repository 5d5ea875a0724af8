using System;

namespace Ralvenor.EnterpriseLibrary.Logging
{
	/// <summary>
	/// The logger behind LogCentral.Current; before each entry is written it asks the
	/// RequestMoreInformation handlers for more text.
	/// </summary>
	public class Logger : LogCentral
	{
		public event LogCentralRequestMoreInformationEventHandler RequestMoreInformation;

		public override void Write(LogType type, string message)
		{
			LogCentralRequestMoreInformationEventArgs e = new LogCentralRequestMoreInformationEventArgs(type);

			if (this.RequestMoreInformation != null)
				this.RequestMoreInformation(this, e);

			if (!string.IsNullOrEmpty(e.MoreInformationMessage))
				message = message + Environment.NewLine + e.MoreInformationMessage;

			base.Write(type, message);
		}
	}
}
