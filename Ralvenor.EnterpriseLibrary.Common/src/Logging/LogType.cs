namespace Ralvenor.EnterpriseLibrary.Logging
{
	/// <summary>
	/// Kind of a log entry; Error, Failed and Fatal are the serious ones.
	/// </summary>
	public enum LogType
	{
		Debug,
		Info,
		Warning,
		Error,
		Failed,
		Fatal
	}
}
