/*
 * Creates a store processor by reflection from the type name held on the store, and attaches the
 * store to it before returning.
 */
using System;
using Client.ELNONIX.Objects;
namespace Reader.Functional.Processors
{
	public class StoreProcessorFactory
	{
		public static IStoreProcessor GetProcessor(IStore store)
		{
			IStoreProcessor processor = (IStoreProcessor)Activator.CreateInstance(Type.GetType(store.ProcessorType));
			processor.Store = store;

			return processor;
		}
	}
}
