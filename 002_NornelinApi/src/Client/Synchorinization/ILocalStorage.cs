using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Nornelin.Api.Data.Models;

namespace Nornelin.Api.Client.Synchorinization
{
	/// <summary>
	/// Storage the synchronizer reads local models from and writes server results into. Create
	/// methods make new local records with ids the caller picks, so server ids can be kept as they
	/// are. Changes are only persisted by SaveChangesAsync, which also records the sync time when
	/// one is given.
	/// </summary>
	public interface ILocalStorage
	{
		/// <summary>
		/// Creates a local book.
		/// </summary>
		/// <param name="id">Id.</param>
		/// <returns></returns>
		ILocalBook CreateBook(Guid id);
		/// <summary>
		/// Creates a local bookmark.
		/// </summary>
		/// <param name="book">Book.</param>
		/// <param name="id">Id.</param>
		/// <returns></returns>
		ILocalBookmark CreateBookmark(ILocalBook book, Guid id);
		/// <summary>
		/// Creates a local position.
		/// </summary>
		/// <param name="book">Book.</param>
		/// <returns></returns>
		ILocalPosition CreatePosition(ILocalBook book);
		/// <summary>
		/// Creates a local category.
		/// </summary>
		/// <param name="id">Id.</param>
		/// <returns></returns>
		ILocalCategory CreateCategory(Guid id);

		/// <summary>
		/// Creates a category descriptor.
		/// </summary>
		/// <param name="type">Category type.</param>
		/// <param name="id">Id, or null if category type is <see cref="ApiCategoryType.Custom"/>.</param>
		/// <returns></returns>
		ILocalCategoryDescriptor CreateCategoryDescriptor(ApiCategoryType type, Guid? id = null);

		/// <summary>
		/// Returns a list of local books.
		/// </summary>
		/// <returns></returns>
		IReadOnlyCollection<ILocalBook> GetBooks();

		/// <summary>
		/// Returns a list of local categoriess.
		/// </summary>
		/// <returns></returns>
		IReadOnlyCollection<ILocalCategory> GetCategories();

		/// <summary>
		/// Gets the last synchronized time.
		/// </summary>
		/// <returns></returns>
		DateTimeOffset? GetLastSynchronizedUtc();

		/// <summary>
		/// Saves changes to storage.
		/// </summary>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <param name="lastSynchronizedUtc">The time synchronization was performed. Null if the local storage hasn't been synchronized yet.</param>
		/// <returns></returns>
		Task SaveChangesAsync(CancellationToken cancellationToken, DateTimeOffset? lastSynchronizedUtc = null);
	}
}
