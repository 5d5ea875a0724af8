/*
 * Checks three pieces of the common library against the test configuration file. It reads a
 * configuration section that comes back as its raw XML node, checks the fallback values of
 * ConvertHelper, and checks how LogCentral takes a configuration file path from the handlers of
 * its static event.
 */
using System.Configuration;
using System.Diagnostics;
using System.Xml;
using Ralvenor.EnterpriseLibrary.Common;
using Ralvenor.EnterpriseLibrary.Logging;
using Xunit;

namespace Ralvenor.EnterpriseLibrary.Tests
{
	public class CommonTests
	{
		[Fact]
		public void RawSectionIsReturnedAsItsXmlNode()
		{
			XmlNode section = (XmlNode)ConfigurationManager.GetSection("ralvenor.raw");

			Assert.Equal("raw", section.Attributes["mode"].Value);
			Assert.Equal("a", section.SelectSingleNode("item").Attributes["key"].Value);
		}

		[Fact]
		public void ConvertHelperFallsBackForNullDbNullAndText()
		{
			Assert.Equal(7, ConvertHelper.ToInt32(null, 7));
			Assert.Equal(7, ConvertHelper.ToInt32(System.DBNull.Value, 7));
			// Text that does not parse as a number falls back to the default just as null and
			// DBNull do, while parsable text such as "12" is converted.
			Assert.Equal(7, ConvertHelper.ToInt32("seven", 7));
			Assert.Equal(12, ConvertHelper.ToInt32("12", 7));
			Assert.Equal(string.Empty, ConvertHelper.ToString(null));
			Assert.True(ConvertHelper.ToBoolean("True"));
			Assert.False(ConvertHelper.ToBoolean(null));
		}

		[Fact]
		public void ConfigurationFilePathComesFromTheFirstHandlerThatAnswers()
		{
			LogCentralFindConfigurationFilePathEventHandler none = sender => string.Empty;
			// The first handler answers with an empty string and is passed over, so the path comes
			// from the second handler.
			LogCentralFindConfigurationFilePathEventHandler found = sender => "/etc/app/Web.config";
			LogCentral.FindConfigurationFilePath += none;
			LogCentral.FindConfigurationFilePath += found;
			try
			{
				Assert.Equal("/etc/app/Web.config", LogCentral.ConfigurationFilePath);
			}
			finally
			{
				// The event is static and shared by every test, so both handlers are removed even
				// when the assertion fails.
				LogCentral.FindConfigurationFilePath -= none;
				LogCentral.FindConfigurationFilePath -= found;
			}
		}
	}
}
