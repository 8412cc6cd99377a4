/*
 * Copies book files into the app's folders, which `PathUtilities` supplies. `CopyToBooksFolder`
 * uses the platform copy and overwrites any file of the same name. `CopyToTempFolder` and
 * `CopyToFolder` stream the bytes into a newly created file. `CopyToBooksFolderFromZip` extracts
 * an archive into a Temp subfolder, picks the first file with a supported extension, copies it
 * into the books folder under the archive's name, then deletes the extracted copy.
 * `CopyToBooksFolderFromEpub` unpacks an epub into a books subfolder named after the file.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Storage;

namespace Nornelin.BooksManagement
{
    public class FileProcessor
    {
        public async Task<string> CopyToBooksFolder(StorageFile file, string fileName)
        {
            var utilities = new Reader.Shared.Utilities.PathUtilities();
            var folder = await utilities.GetBooksFolder();
            // ReplaceExisting overwrites an earlier book with the same name instead of failing or
            // renaming the copy.
            var result = await file.CopyAsync(folder, fileName, NameCollisionOption.ReplaceExisting);
            return result.Path;
        }

        public async Task<string> CopyToTempFolder(StorageFile file, string fileName)
        {
            var utilities = new Reader.Shared.Utilities.PathUtilities();
            var folder = await utilities.GetFolder("Temp");
            var result = await this.CopyToFolder(file, fileName, folder);
            return result;
        }

        public async Task<string> CopyToFolder(StorageFile file, string fileName, StorageFolder folder)
        {
            // With no collision option the platform default, FailIfExists, applies, so an existing
            // file of that name makes this call throw instead of overwriting it.
            var result = await folder.CreateFileAsync(fileName);
            using (var target = await result.OpenStreamForWriteAsync())
            {
                using (var source = await file.OpenStreamForReadAsync())
                {
                    await source.CopyToAsync(target);
                }
            }
            return result.Path;
        }

        public async Task<string> CopyToBooksFolderFromZip(StorageFile zipFile, string uid)
        {
            string archiveName = null;

            using (var zipFileStream = await zipFile.OpenStreamForReadAsync())
            {
                // A uid that parses as a GUID is kept exactly as given, so the same uid always
                // maps to the same folder and book file name. Anything else gets a fresh random
                // name of 32 hex digits with no hyphens.
                if (Guid.TryParse(uid, out var guid))
                {
                    archiveName = uid;
                }
                else
                {
                    archiveName = Guid.NewGuid().ToString("N");
                }

                var utilities = new Reader.Shared.Utilities.PathUtilities();
                var temporaryFolder = await utilities.GetFolder("Temp");
                // ReplaceExisting clears out anything left from an earlier extraction under the
                // same name before new files arrive.
                var sourceFolder = await temporaryFolder.CreateFolderAsync(
                    archiveName,
                    CreationCollisionOption.ReplaceExisting);

                var compressionUtilities = new Reader.Shared.Utilities.CompressionUtilities();
                await compressionUtilities.Extract(zipFileStream, sourceFolder);

                var firstFile = await this.GetFirstFile(sourceFolder);
                if (firstFile != null)
                {
                    // FileType includes the leading dot, so a GUID name plus ".fb2" gives
                    // "<guid>.fb2".
                    var extension = firstFile.FileType;
                    var account = await this.CopyToBooksFolder(firstFile, archiveName + extension);
                    try
                    {
                        // A failed delete is ignored because the book has already been copied, and
                        // its path is still returned.
                        await firstFile.DeleteAsync();
                    }
                    catch { }

                    return account;
                }
            }

            // Null means the archive held no top-level file with a supported extension.
            return null;
        }

        public async Task CopyToBooksFolderFromEpub(string epubFilePath)
        {
            var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(epubFilePath);
            // For example, "story.epub" yields a target subfolder named "story".
            var fileName = Path.GetFileNameWithoutExtension(epubFilePath);
            var booksFolder = await new Reader.Shared.Utilities.PathUtilities().GetBooksFolder();
            var targetFolder = await new Reader.Shared.Utilities.PathUtilities().GetFolder(fileName, booksFolder);
            using (var stream = await file.OpenStreamForReadAsync())
            {
                await new Reader.Shared.Utilities.CompressionUtilities().Extract(stream, targetFolder);
            }
        }

        private async Task<StorageFile> GetFirstFile(StorageFolder folder)
        {
            var files = await folder.GetFilesAsync();
            // The comparison ignores case, so ".EPUB" matches. When several files match, the order
            // returned by GetFilesAsync decides which one is chosen.
            var formats = new[] { ".fb2", ".txt", ".epub" };
            foreach (var file in files)
            {
                var extension = Path.GetExtension(file.Path);
                foreach (var format in formats)
                {
                    if (extension.Equals(format, StringComparison.OrdinalIgnoreCase))
                    {
                        return file;
                    }
                }
            }
            return null;
        }
    }
}
