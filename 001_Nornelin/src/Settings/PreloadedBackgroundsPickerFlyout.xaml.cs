/*
 * Lists built-in page background images and lets the user either pick one or import their own
 * image from the device, with each route gated by an in-app purchase check. Loading fills the
 * list. A selection or the import button builds an action that stores the chosen image path in
 * ContentSettings, raises BackgroundChanged and closes the hosting Popup. When the matching item
 * is NotPurchased or Unknown, that action goes to ShowCombinedPurchaseOffer instead of running
 * directly.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Nornelin.Common;
using Nornelin.InAppPurchases;
using Nornelin.Controls;
using Windows.Storage.Pickers;
using Windows.Storage;
using System;
using Nornelin.BooksManagement;
using System.IO;
using Windows.Storage.Search;
using Reader.Shared.Utilities;

namespace Nornelin.Settings
{
    public sealed partial class PreloadedBackgroundsPickerFlyout: LayoutAwarePage
    {
        public PreloadedBackgroundsPickerFlyout()
        {
            InitializeComponent();
            // The list is filled on Loaded, after InitializeComponent has created
            // BackgroundSelector.
            Loaded += LoadedHandler;
        }

        public event EventHandler BackgroundChanged;

        private void OnBackgroundChanged()
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            var handler = BackgroundChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        void LoadedHandler(object sender, RoutedEventArgs e)
        {
            // Each ImagePath is a package URI that is stored as-is in the setting; several
            // ImageName values repeat, so only the path tells the entries apart.
            var images = new PageBackgroundDescription[]
            {
                new PageBackgroundDescription
                    {ImageName = "Old paper", ImagePath = "ms-appx:///Images/PageBackground.jpg"},
                new PageBackgroundDescription
                    {ImageName = "Burned ancient paper", ImagePath = "ms-appx:///Images/PageTextures/old-02.jpg"},
                new PageBackgroundDescription
                    {ImageName = "Burned ancient paper", ImagePath = "ms-appx:///Images/PageTextures/old-03.jpg"},
                new PageBackgroundDescription
                    {ImageName = "Burned ancient paper", ImagePath = "ms-appx:///Images/PageTextures/old-04.jpg"},
                new PageBackgroundDescription
                    {ImageName = "Burned ancient paper", ImagePath = "ms-appx:///Images/PageTextures/old-05.jpg"},
                new PageBackgroundDescription
                    {ImageName = "Burned ancient paper", ImagePath = "ms-appx:///Images/PageTextures/old-06.jpg"},
                new PageBackgroundDescription
                    {ImageName = "Burned ancient paper", ImagePath = "ms-appx:///Images/PageTextures/old-07.jpg"},
                new PageBackgroundDescription
                    {ImageName = "Burned ancient paper", ImagePath = "ms-appx:///Images/PageBackground3.jpg"},
                new PageBackgroundDescription
                    {ImageName = "Burned ancient paper", ImagePath = "ms-appx:///Images/PageTextures/old-01.png"},
                new PageBackgroundDescription
                    {ImageName = "Burned ancient paper", ImagePath = "ms-appx:///Images/PageTextures/old-08.jpg"}
            };

            BackgroundSelector.ItemsSource = images;
        }

        void BackClickHandler(object sender, RoutedEventArgs e)
        {
            CloseFlyout();
        }

        void CloseFlyout()
        {
            // This only closes anything when the page is the direct child of a Popup; otherwise
            // the call does nothing.
            var popup = this.Parent as Popup;
            if (popup != null) popup.IsOpen = false;
        }

        void SelectionChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex to -1 in cancelAction raises SelectionChanged again with no
            // selection, and this return stops that from reopening the offer.
            if (BackgroundSelector.SelectedItem == null)
                return;

            Action action = delegate
                {
                    // The selection is read from sender only when the action runs, which may be
                    // after the purchase offer completes.
                    ContentSettings.Instance.BackgroundImage =
                        ((PageBackgroundDescription) ((ListView) sender).SelectedItem).ImagePath;
                    OnBackgroundChanged();
                    CloseFlyout();
                };
            // Clearing the selection after a declined offer lets the user tap the same item again,
            // because re-tapping an already selected item raises no SelectionChanged.
            Action cancelAction = delegate { BackgroundSelector.SelectedIndex = -1; };

            var pageBackgroundsItem = InAppItemsManager.Current.GetItemById("PreloadedPageBackgrounds");
            // Any purchase state other than these two is treated as owned, and the background is
            // applied at once.
            if (pageBackgroundsItem.PurchaseState == InAppItem.State.NotPurchased ||
                pageBackgroundsItem.PurchaseState == InAppItem.State.Unknown)
                InAppManager.Current.ShowCombinedPurchaseOffer("PreloadedPageBackgrounds", action, cancelAction);
            else
                action();
        }

        void ChooseBackgroundPhoneClickHandler(object sender, RoutedEventArgs e)
        {
            // Because this async lambda is an Action, the caller regains control at the first
            // await, before a file is picked.
            Action action = async () =>
            {
                var picker = new FileOpenPicker();
                picker.ViewMode = PickerViewMode.Thumbnail;
                picker.SuggestedStartLocation = PickerLocationId.PicturesLibrary;
                picker.FileTypeFilter.Add(".jpg");
                picker.FileTypeFilter.Add(".jpeg");
                picker.FileTypeFilter.Add(".png");
                picker.FileTypeFilter.Add(".gif");

                var imageFile = await picker.PickSingleFileAsync();
                // A null result means the picker was dismissed; the setting and the flyout are
                // left unchanged.
                if (imageFile == null) return;

                var curFolder = await new PathUtilities().GetPageBackgroundsFolder();

                // Every file already in the backgrounds folder is deleted so only the new import
                // remains there; a failed delete is ignored so the import still continues.
                var existingFiles = await curFolder.GetFilesAsync();
                foreach (var file in existingFiles)
                    try
                    {
                        await file.DeleteAsync();
                    }
                    catch { }

                // For example, "photo.png" is stored as a new GUID plus ".png", so each import
                // gets a fresh file name inside the emptied folder.
                var filename = Guid.NewGuid().ToString() + Path.GetExtension(imageFile.Name);
                var path =
                    await
                        new FileProcessor().CopyToFolder(imageFile, filename, curFolder);

                // The path returned by CopyToFolder goes into the same setting that otherwise
                // holds the ms-appx URIs.
                ContentSettings.Instance.BackgroundImage = path;
                OnBackgroundChanged();
                CloseFlyout();
            };

            var pageBackgroundsItem = InAppItemsManager.Current.GetItemById("CustomPageBackgrounds");
            // The cancel action passed here is null, since this route has no list selection to
            // reset.
            if (pageBackgroundsItem.PurchaseState == InAppItem.State.NotPurchased ||
                pageBackgroundsItem.PurchaseState == InAppItem.State.Unknown)
                InAppManager.Current.ShowCombinedPurchaseOffer("CustomPageBackgrounds", action, null);
            else
                action();
        }
    }
}
