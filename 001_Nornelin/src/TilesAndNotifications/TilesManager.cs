/*
 * Pins a Start-screen tile for each book and drives the app's main live tile from book covers.
 * Covers that are not packaged assets are re-encoded as JPEGs in the local "Tiles" folder. Each
 * JPEG is named after the book's tile id plus a suffix: none for pinned tiles, "_main" for the
 * main tile's book image, and "_additional" for its cover collection. Every delete path finds its
 * images by these names. UpdateMainTile clears the tile, removes the old "_main" images, and then
 * pushes a reading-progress notification, a logo notification and, when one can be built, a
 * cover-collection notification, swallowing any failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Search;
using Windows.Storage.Streams;
using Windows.UI.Notifications;
using Windows.UI.Popups;
using Windows.UI.StartScreen;
using Nornelin.Launch;
using Nornelin.DataModel.Objects;
using NotificationsExtensions.TileContent;
using Reader.Shared.Utilities;

namespace Nornelin.TilesAndNotifications
{
    public class TilesManager
    {
        #region Creating tile images

        private async Task<string> GenerateTileImage(BookCover cover, string imagePathAdditionalParameter)
        {
            string returnValue;

            if ((cover.ImagePath.StartsWith("ms-appx")) || (cover.ImagePath.StartsWith("/SampleBooks")))
            {
                returnValue = cover.ImagePath;
            }
            else
            {
                var tilesFolder = await new PathUtilities().GetFolder("Tiles");
                // GetFileFromPathAsync is given the stored path with forward slashes turned into
                // backslashes.
                var sourceFile = await StorageFile.GetFileFromPathAsync(cover.ImagePath.Replace("/", "\\"));

                IRandomAccessStream sourceStream = await sourceFile.OpenReadAsync();

                // The file name is the secondary tile id plus the suffix; DeleteTile relies on
                // this to find "<id>.jpg".
                var newFileName = this.ConvertPathToId(cover.FilePath) + imagePathAdditionalParameter + ".jpg";
                // ReplaceExisting lets a later call for the same book and suffix overwrite the
                // earlier image instead of failing.
                var sampleFile = await tilesFolder.CreateFileAsync(newFileName, CreationCollisionOption.ReplaceExisting);

                await GraphicUtilities.ToJpeg(sourceStream, sampleFile, 350.0, 0.0);
                returnValue = "ms-appdata:///local/Tiles/" + newFileName;

                // The source stream is disposed only after ToJpeg has finished reading it.
                sourceStream.Dispose();

                tilesFolder = null;
                sourceStream = null;
                newFileName = null;
            }

            return returnValue;
        }

        #endregion

        #region Managing Tiles (pinning, deleting, checking if a tile exists)

        /// <summary>
        /// Generates the tile image, then asks the user to pin a tile whose id comes from the book
        /// path. If the user declines, the image written for it is removed again. The result is
        /// true only when the tile was actually pinned.
        /// </summary>
        public async Task<bool> CreateBookTile(BookCover cover, Rect rect)
        {
            var tileImageUri = await this.GenerateTileImage(cover, "");

            // LaunchManager.OpenBook finds the book by its file name without extension.
            String activationParameters = new LaunchManager().SerializeLaunchParameters(LaunchParameterTypes.Tile, LaunchActionTypes.OpenBook, Path.GetFileNameWithoutExtension(cover.FilePath));
            var squareLogoUri = new Uri(tileImageUri.Replace("ms-appx:/Assets", "ms-appx:///Assets"));

            // The short name and the display name are both "Title, Author". The same image serves
            // as the square logo and, below, the wide logo.
            SecondaryTile tile = new SecondaryTile(this.ConvertPathToId(cover.FilePath), cover.Title + ", " + cover.Author, cover.Title + ", " + cover.Author, activationParameters, TileOptions.ShowNameOnLogo | TileOptions.ShowNameOnWideLogo, squareLogoUri);
            tile.BackgroundColor = Windows.UI.Colors.Black;
            tile.WideLogo = squareLogoUri;

            // The confirmation flyout is placed above the given selection rectangle.
            var isTileCreated = await tile.RequestCreateForSelectionAsync(rect, Placement.Above);

            if (!isTileCreated)
            {
                // Path.GetFileName takes the last segment of the returned URI, for example
                // "MyBook.jpg". TryDeletingTileImage then deletes a file of that exact name in
                // Tiles if one exists.
                await this.TryDeletingTileImage(Path.GetFileName(tileImageUri));
            }

            return isTileCreated;
        }

        public bool TileExists(String bookPath)
        {
            return SecondaryTile.Exists(this.ConvertPathToId(bookPath));
        }

        /// <summary>
        /// Asks the user to unpin the book's tile. Passing Rect.Empty requests deletion without
        /// anchoring the flyout to a rectangle.
        /// </summary>
        public async Task<bool> DeleteTile(String bookPath, Rect rect)
        {
            SecondaryTile tile = new SecondaryTile(this.ConvertPathToId(bookPath));
            bool isTileDeleted = false;

            if (rect != Rect.Empty)
            {
                isTileDeleted = await tile.RequestDeleteForSelectionAsync(rect, Placement.Above);
            }
            else
            {
                isTileDeleted = await tile.RequestDeleteAsync();
            }

            if (isTileDeleted)
            {
                // Only the unsuffixed image belonging to the pinned tile is removed here. "_main"
                // and "_additional" images are cleared by DeleteMainTileBookImagesWithParameters.
                var fileName = this.ConvertPathToId(bookPath) + ".jpg";

                await this.TryDeletingTileImage(fileName);
            }

            return isTileDeleted;
        }

        private async Task TryDeletingTileImage(string fileName)
        {
            var tilesFolder = await new PathUtilities().GetFolder("Tiles");
            // Lists the whole Tiles folder and matches the name exactly. When no file matches,
            // nothing happens.
            var file = (await tilesFolder.GetFilesAsync(CommonFileQuery.OrderByName)).FirstOrDefault(x => x.Name == fileName);

            if (file != null)
            {
                await file.DeleteAsync();
            }
        }


        /// <summary>
        /// Tile ids are the book file name without extension, less the characters a tile id may
        /// not hold (it takes only letters, digits, "." and "_"), so two books with the same name
        /// in different folders share one id.
        /// </summary>
        private String ConvertPathToId(string path)
        {
            // Example: "C:\Books\War & Peace.v2.epub" gives "War & Peace.v2", which becomes
            // "WarPeace.v2".
            return Regex.Replace(System.IO.Path.GetFileNameWithoutExtension(path), "[^A-Za-z0-9._]", "");
        }

        #endregion

        #region Updating main Tile - PLATFORM SPECIFIC!

        /// <summary>
        /// Builds the wide text-and-image template with the author as heading and the title plus
        /// progress as body. For example, PercentRead 42 shows "42% read". A text-only square
        /// template is attached for the square tile size.
        /// </summary>
        private async Task<ITileWideSmallImageAndText05> CreateMainTileBookUpdate(BookCover cover)
        {
                var generatedImageUri = await this.GenerateTileImage(cover, "_main");

                var tileContent = TileContentFactory.CreateTileWideSmallImageAndText05();
                tileContent.TextHeading.Text = cover.Author;
                tileContent.TextBodyWrap.Text = cover.Title + "\r\n" + cover.PercentRead + "% read";
                tileContent.Image.Src = generatedImageUri;
                tileContent.Image.Alt = cover.Title;

                var squareTileContent = TileContentFactory.CreateTileSquareText03();
                squareTileContent.TextBody1.Text = cover.Author;
                squareTileContent.TextBody2.Text = cover.Title;
                squareTileContent.TextBody3.Text = cover.PercentRead + "% read";

                tileContent.SquareContent = squareTileContent;

                return tileContent;
           }

        /// <summary>
        /// Builds a fixed wide-and-square notification from the packaged logos, with branding
        /// turned off so the logo image is shown without the app name.
        /// </summary>
        private ITileWideImage CreateMainTileLogoUpdate()
        {
            var tileContent = TileContentFactory.CreateTileWideImage();
            tileContent.Image.Src = "ms-appx:///Assets/WideLogo.png";
            tileContent.Image.Alt = "Nornelin";

            var squareTileContent = TileContentFactory.CreateTileSquareImage();
            squareTileContent.Image.Src = "ms-appx:///Assets/Logo.png";
            squareTileContent.Image.Alt = "Nornelin";

            tileContent.SquareContent = squareTileContent;
            tileContent.Branding = TileBranding.None;

            return tileContent;
        }

        /// <summary>
        /// Returns null when covers is empty, when the first cover is a packaged asset, or when no
        /// further cover produced a generated image. Otherwise the first cover fills the large slot
        /// and later covers fill the small slots.
        /// </summary>
        private async Task<ITileWideImageCollection> CreateMainTileImageCollectionUpdate(BookCover[] covers)
        {
            var tileContent = default(ITileWideImageCollection);

            if (covers.Length != 0)
            {
                // Stays true until at least one additional cover gives a generated image. While it
                // is true, the method returns null and no collection notification is sent.
                bool noWideLogoSuppress = true;
                string additionalParameter = "_additional";

                // Old "_additional" images are deleted first because every call regenerates them
                // under the same names.
                await this.DeleteMainTileBookImagesWithParameters(additionalParameter);

                var generatedImageUri = await this.GenerateTileImage(covers[0], additionalParameter);

                if (!generatedImageUri.StartsWith("ms-appx:///"))
                {
                    tileContent = TileContentFactory.CreateTileWideImageCollection();
                    tileContent.ImageMain.Src = generatedImageUri;

                    if (covers.Length > 1)
                    {
                        // The index never reaches 5, so at most four small slots are filled.
                        for (int i = 1; i < (covers.Length + 1 > 5 ? 5 : covers.Length); i++)
                        {
                            var additionalImageUri = string.Empty;
                            if (i < (covers.Length - 1))
                            {
                                additionalImageUri = await this.GenerateTileImage(covers[i], additionalParameter);
                                if (!additionalImageUri.StartsWith("ms-appx:///") && (!additionalImageUri.StartsWith("/SampleBooks")))
                                {
                                    noWideLogoSuppress = false;
                                    // The slots are filled in this order: index 1 goes to column 1
                                    // row 1, index 2 to column 2 row 2, index 3 to column 1 row 2,
                                    // and index 4 to column 2 row 1.
                                    if (i == 1) tileContent.ImageSmallColumn1Row1.Src = additionalImageUri;
                                    if (i == 2) tileContent.ImageSmallColumn2Row2.Src = additionalImageUri;
                                    if (i == 3) tileContent.ImageSmallColumn1Row2.Src = additionalImageUri;
                                    if (i == 4) tileContent.ImageSmallColumn2Row1.Src = additionalImageUri;
                                }
                            }
                        }
                    }

                    if (!noWideLogoSuppress)
                    {
                        var squareTileContent = TileContentFactory.CreateTileSquareImage();
                        squareTileContent.Image.Src = "ms-appx:///Assets/Logo.png";
                        squareTileContent.Image.Alt = "Nornelin";

                        tileContent.SquareContent = squareTileContent;
                        tileContent.Branding = TileBranding.None;

                        return tileContent;
                    }
                    else
                    {
                        return default(ITileWideImageCollection);
                    }
                }
            }

            return default(ITileWideImageCollection);
        }

        /// <summary>
        /// The order matters. Clear drops earlier notifications, and stale "_main" images are
        /// deleted before CreateMainTileBookUpdate writes a new one under the same name. A null
        /// collection is simply not sent.
        /// </summary>
        public async Task UpdateMainTile(BookCover cover, BookCover[] additionalCovers)
        {
            try
            {
                var tileUpdater = TileUpdateManager.CreateTileUpdaterForApplication();

                tileUpdater.Clear();
                await this.DeleteMainTileBookImagesWithParameters("_main");

                // If any step throws, the remaining updates are skipped. Because Clear has already
                // run, the tile can be left with only the updates sent before the failure.
                try
                {
                    var notificationContent = await this.CreateMainTileBookUpdate(cover);
                    tileUpdater.Update(notificationContent.CreateNotification());

                    var tileLogoContent = this.CreateMainTileLogoUpdate();
                    tileUpdater.Update(tileLogoContent.CreateNotification());

                    var tileUpdateContent = await this.CreateMainTileImageCollectionUpdate(additionalCovers);

                    if (tileUpdateContent != null)
                    {
                        tileUpdater.Update(tileUpdateContent.CreateNotification());
                    }

                }
                catch
                {
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes every file in Tiles whose name, without its extension, contains the given text
        /// anywhere, not only at its end. Errors while listing or deleting are ignored, and a file
        /// whose delete throws stops the loop.
        /// </summary>
        private async Task DeleteMainTileBookImagesWithParameters(string parameter)
        {
            var tilesFolder = await new PathUtilities().GetFolder("Tiles");

            try
            {
                var filesInTilesFolder = await tilesFolder.GetFilesAsync();

                foreach (var file in filesInTilesFolder)
                {
                    if (System.IO.Path.GetFileNameWithoutExtension(file.Name).Contains(parameter))
                    {
                        await file.DeleteAsync();
                    }
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
