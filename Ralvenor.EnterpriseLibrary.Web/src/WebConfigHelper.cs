using System.IO;
using System.Security.Permissions;
using System.Web;

namespace Ralvenor.EnterpriseLibrary.Web
{
	/// <summary>
	/// This class contains methods for interfacing with the Web.config file.
	/// </summary>
	public static class WebConfigHelper
	{
		/// <summary>Returns root web.config file name.</summary>
		public static string RootWebConfigFilePath
		{
			[FileIOPermission(SecurityAction.LinkDemand, Unrestricted = true)]
			get
			{
				// Without a hosted ASP.NET app domain there is no app id, and an empty string is
				// returned.
				if (string.IsNullOrEmpty(HttpRuntime.AppDomainAppId))
				{
					return string.Empty;
				}

				// For example, "C:\site\" and "C:\site" both give "C:\site\Web.config", with the
				// platform's own directory separator.
				string filePath = Path.Combine(HttpRuntime.AppDomainAppPath, "Web.config");

				if (!File.Exists(filePath))
				{
					return string.Empty;
				}

				return filePath;
			}
		}
	}
}
