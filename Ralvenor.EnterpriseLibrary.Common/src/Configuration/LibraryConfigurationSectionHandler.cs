/*
 * Returns each configuration section's raw XML node unparsed, leaving interpretation to whoever
 * reads the section.
 */
using System;
using System.Xml;

namespace Ralvenor.EnterpriseLibrary.Common.Configuration
{	
	internal sealed class LibraryConfigurationSectionHandler : System.Configuration.IConfigurationSectionHandler
	{
        public object Create(Object parent, Object configContext, XmlNode section)
		{
			// Parent and context are ignored, so settings from parent configuration files are not
			// merged.
			return section;
		}
	}
}
