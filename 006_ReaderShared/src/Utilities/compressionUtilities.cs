/*
 * Unpacks a zip archive into a Windows storage folder, recreating each entry's directory path
 * beneath it. The path overload opens the archive file and resolves the destination folder, then
 * passes both to the stream overload, which walks the entries and uses GetParentFolder to reach
 * each file's folder before copying its bytes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Reader.Shared.Utilities
{
	public class CompressionUtilities
	{

		#region Methods

		public async Task Extract(string archivePath, string destinationFolderName)
		{
			Stream zipFileStream = await (await Windows.Storage.StorageFile.GetFileFromPathAsync(archivePath)).OpenStreamForReadAsync();
			Windows.Storage.StorageFolder destinationFolder = await new PathUtilities().GetFolder(destinationFolderName);
			await Extract(zipFileStream, destinationFolder);
		}

		public async Task Extract(Stream zipFileStream, Windows.Storage.StorageFolder destinationFolder)
		{
			using (var zip = new ZipArchive(zipFileStream))
			{
				foreach (var entry in zip.Entries)
				{
					var zipStream = entry.Open();

					// Entries with an empty Name, such as directory records whose full name ends
					// in a separator, are skipped.
					if (!String.IsNullOrEmpty(entry.Name))
					{

						Windows.Storage.StorageFolder parentFolder = await GetParentFolder(destinationFolder, entry.FullName);

						var destFile = await parentFolder.CreateFileAsync(entry.Name);
						Stream destFileStream = await destFile.OpenStreamForWriteAsync();
						await zipStream.CopyToAsync(destFileStream);

						zipStream.Dispose();
						destFileStream.Dispose();

						zipStream = null;
						destFileStream = null;
					}
				}
			}
		}

		private async Task<Windows.Storage.StorageFolder> GetParentFolder(Windows.Storage.StorageFolder destinationFolder, String entryFullName)
		{
			Windows.Storage.StorageFolder parentFolder = destinationFolder;
			// Both separators are accepted, so "a/b\c.txt" splits into a, b and c.txt; the last
			// segment is the file name.
			string[] nestedFolders = entryFullName.Split(new string[] { "\\", "/" }, StringSplitOptions.None);

			foreach (string segment in nestedFolders)
			{
				if (segment == "..")
				{
					throw new InvalidDataException("Archive entry path leads outside the destination folder: " + entryFullName);
				}
			}

			if (nestedFolders.Length > 1)
			{
				// Walks every segment but the last, descending one folder per step from the
				// destination.
				for (int i = 0; i < nestedFolders.Length - 1; i++)
				{
					parentFolder = await new PathUtilities().GetFolder(nestedFolders[i], parentFolder);
				}
			}
			return parentFolder;
		}

		#endregion Methods

	}
}
