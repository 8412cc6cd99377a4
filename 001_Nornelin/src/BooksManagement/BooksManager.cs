/*
 * Reads a book's metadata and cover through a format processor chosen from the file path and
 * format. The processor is created on first use, so construction does no parsing. For FB2 files
 * the embedded cover bytes are written to a per-book folder and that file's path is returned.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Client.ELNONIX.Objects;
using Reader.Functional.Objects;
using Reader.Functional.Processors;
using Reader.Shared.Utilities;
using Windows.Storage;

namespace Nornelin.BooksManagement
{
	public class BooksManager
	{
		private string filePath;
		private IFormatProcessor processor;
		private IFormatProcessor FormatProcessor
		{
			// Creates the processor once and caches it; filePath and format are set only in the
			// constructor.
			get { return processor ?? (processor = GetFormatProcessor()); }
		}

		private Formats format;

		private IFormatProcessor GetFormatProcessor()
		{
			return ProcessorFactory.GetProcessor(format, filePath);
		} 

		public BooksManager(string filePath, Formats format)
		{
			this.filePath = filePath;
			this.format = format; 
		}

		public async Task<string> GetTitleImagePath()
		{
			switch (format)
			{
				case Formats.FB2:
					// For "Tale.fb2" the cover is written to the books folder as
					// "Tale/titleImage.jpg".
					return await SaveFB2PictureLocally(FormatProcessor.CoverImage,
						Path.GetFileNameWithoutExtension(filePath));

				case Formats.FB2Zip:
					// A zipped FB2 supplies a cover link directly, so nothing is written locally.
					return FormatProcessor.CoverPageImageLink;

				default: return "";
			}
		}

		public string GetTitle()
		{
			return FormatProcessor.BookTitle;
		}

		public string GetAuthor()
		{
			return FormatProcessor.AuthorName;
		}

		public string GetDescription()
		{
			return FormatProcessor.BookDescription;
		}

		public Genre[] GetGenres()
		{
			return
				FormatProcessor.Genres.Select(genre => new Genre
				{
					Name = genre

				}).ToArray();
		}

		async private Task<string> SaveFB2PictureLocally(byte[] imageCode, string folder)
		{
			// An empty cover gives "", the same result as an unsupported format.
			if (imageCode.Length == 0)
				return "";

			var booksFolder = await new PathUtilities().GetBooksFolder();
			// Reuses an existing folder and overwrites any earlier cover, so books with the same
			// file name share one image file.
			var currentFolder = await booksFolder.CreateFolderAsync(folder, CreationCollisionOption.OpenIfExists);
			var image = await currentFolder.CreateFileAsync("titleImage.jpg", CreationCollisionOption.ReplaceExisting);

			await FileIO.WriteBytesAsync(image,imageCode);  

			return image.Path;
		}

	}
}
