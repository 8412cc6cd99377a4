/*
 * Turns the nullable LocalModifiedUtc and Version of a local model into required values, throwing
 * ArgumentOutOfRangeException with a label from DisplayName when one is missing. The request
 * builders in SynchronizationExtensions must call these with method syntax, because plain member
 * access still reaches the nullable property.
 */
using System;

namespace Nornelin.Api.Client.Synchorinization
{
	public static class LocalModelExtensions
	{
		public static DateTimeOffset LocalModifiedUtc(this ILocalModel localModel)
		{
			if (!localModel.LocalModifiedUtc.HasValue)
				throw new ArgumentOutOfRangeException(nameof(localModel), $"{localModel.DisplayName()} {nameof(LocalModifiedUtc)} must be specified.");
			return localModel.LocalModifiedUtc.Value;
		}

		public static Guid Version(this ILocalModel localModel)
		{
			if (!localModel.Version.HasValue)
				throw new ArgumentOutOfRangeException(nameof(localModel), $"{localModel.DisplayName()} {nameof(Version)} must be specified.");
			return localModel.Version.Value;
		}

		/// <summary>
		/// Tests book, then bookmark, then position, so any other model, such as a category, gets
		/// the generic label.
		/// </summary>
		static string DisplayName(this ILocalModel localModel)
		{
			var book = localModel as ILocalBook;
			if (book != null)
				return $"Local Book #{book.Id}";
			var bookmark = localModel as ILocalBookmark;
			if (bookmark != null)
				return $"Local Bookmark #{bookmark.Id}";
			if (localModel is ILocalPosition)
				return $"Local Position";
			return "Local Model";
		}
	}
}
