using Client.ELNONIX.Objects;
using Reader.Functional.Processors;
using Xunit;

namespace Nornelin.Tests
{
	public class StoreTests
	{
		[Fact]
		public void StoresGetTheProcessorTheirTypeNames()
		{
			var catalog = new Store { Name = "ManyBooks", ServiceURL = "http://127.0.0.1/opds/", ProcessorType = typeof(OPDSProcessor).AssemblyQualifiedName };
			var account = new Store { Name = "Nornelin", ServiceURL = "http://127.0.0.1/", ProcessorType = typeof(NornelinProcessor).AssemblyQualifiedName };

			var catalogProcessor = StoreProcessorFactory.GetProcessor(catalog);
			var accountProcessor = StoreProcessorFactory.GetProcessor(account);

			Assert.IsType<OPDSProcessor>(catalogProcessor);
			Assert.Same(catalog, catalogProcessor.Store);
			Assert.IsType<NornelinProcessor>(accountProcessor);
			Assert.Same(account, accountProcessor.Store);
			// Nothing is loaded yet: the first incremental load asks for the root folder.
			Assert.Null(((OPDSProcessor)catalogProcessor).CurrentFeed);
			Assert.False(catalogProcessor.CanGoBack);
		}
	}
}
