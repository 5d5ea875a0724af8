using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The configuration system and the SQL Server stand-in are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Ralvenor.EnterpriseLibrary.Tests.WebTestsLast", "Ralvenor.EnterpriseLibrary.Tests")]

namespace Ralvenor.EnterpriseLibrary.Tests
{
	/// <summary>
	/// Under Mono, once HttpRuntime starts, ConfigurationManager reads web configuration instead of
	/// the test assembly's config file, so the Web tests run after all others.
	/// </summary>
	public class WebTestsLast : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
		{
			return testCollections.OrderBy(c => c.DisplayName.EndsWith(".WebTests"));
		}
	}
}
