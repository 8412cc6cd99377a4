#pragma warning disable 108
#pragma warning disable 114

using Nornelin.Common;
using Nornelin.DataModel.Objects;
using Nornelin.InAppPurchases;
using Nornelin.Localization;
using Client.ELNONIX.Objects;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Markup;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Shapes;
using Popup = global::Windows.UI.Xaml.Controls.Primitives.Popup;


namespace Nornelin.Categories
{
    public sealed class CategoriesFlyout : LayoutAwarePage, IComponentConnector
    {
        public CategoriesFlyout()
        {
            InitializeComponent();
            // The flyout opens on the assignment of categories to the books it is given.
            SwitchMode(Mode.Assign);
        }

        private const string CustomsCategoriesItemId = "CustomsCats";

        private bool _toolBarIsUp;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private AppBar BottomAppBar;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private TranslateTransform AppBarTTransform;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private StackPanel ConfirmationPanel;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private Button ButtonDone;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private Button ButtonManage;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private Button ButtonAddCategory;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private Button ButtonDelete;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private Button ButtonSave;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private Button ButtonCancel;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private Button ButtonYesDelete;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private Button ButtonNoDelete;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private StackPanel FlyoutContent;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private AssignCategoriesControl AssignCategoriesControl;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private CategoryEditControl CategoryEditCtl;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private CategoriesControl EditCategoriesControl;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private TextBlock HeaderBlock;

        [GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private bool _contentLoaded;

        public void AddBooks(
            IEnumerable<BookCover> books)
        {
            AssignCategoriesControl.AddBooks(books);
        }

        private Mode CurrentMode { get; set; }

        private Mode PreviousMode { get; set; }

        private EditMode CurrentEditMode { get; set; }

        public event EventHandler PopupClosed;

        private void OnPopupClosed()
        {
            EventHandler popupClosedEvent = PopupClosed;
            if (popupClosedEvent != null)
                popupClosedEvent(this, EventArgs.Empty);
        }

        private void BackClickedHandler(object sender, RoutedEventArgs e)
        {
            switch (CurrentMode)
            {
                case Mode.Assign:
                    ClosePopup();
                    break;
                case Mode.EditCategoriesList:
                    SwitchMode(Mode.Assign);
                    break;
                case Mode.AddOrEdit:
                    SwitchMode(PreviousMode);
                    break;
            }
        }

        private void ClosePopup()
        {
            var popup = Parent as Popup;
            if (popup != null)
            {
                popup.IsOpen = false;
            }

            OnPopupClosed();
        }

        private void ButtonDoneClickHandler(object sender, RoutedEventArgs e)
        {
            AssignCategoriesControl.Save();
            ClosePopup();
        }

        private void ButtonManageCategoriesClickHandler(object sender, RoutedEventArgs e)
        {
            SwitchMode(Mode.EditCategoriesList);
        }

        private async void ReturnToAssignModeHandler(object sender, RoutedEventArgs e)
        {
            SwitchMode(Mode.Assign);
            await Task.Delay(5000);
            BottomAppBar.IsOpen = false;
            BottomAppBar.IsOpen = true;
            BottomAppBar.IsOpen = false;
            BottomAppBar.IsOpen = true;
        }

        private void SwitchMode(Mode newMode)
        {
            PreviousMode = CurrentMode;
            CurrentMode = newMode;
            ButtonSave.IsEnabled = false;
            if (_toolBarIsUp)
            {
                CategoryLostFocusHandler(null, EventArgs.Empty);
            }
            switch (newMode)
            {
                case Mode.EditCategoriesList:
                    EditCategoriesControl.Visibility = Visibility.Visible;
                    EditCategoriesControl.ClearSelections();
                    AssignCategoriesControl.Visibility = Visibility.Collapsed;
                    CategoryEditCtl.Visibility = Visibility.Collapsed;
                    AssignCategoriesControl.Opacity = 0;
                    ButtonManage.Visibility = Visibility.Collapsed;
                    ButtonDone.Visibility = Visibility.Collapsed;
                    ButtonAddCategory.Visibility = Visibility.Visible;
                    ButtonDelete.IsEnabled = false;
                    ButtonDelete.Visibility = Visibility.Visible;
                    ButtonSave.Visibility = Visibility.Collapsed;
                    ButtonCancel.Visibility = Visibility.Collapsed;
                    HeaderBlock.Text = AppResourceManager.Current.GetString("CategoriesPage_Header");
                    AnimateShowing(EditCategoriesControl);
                    AnimateShowing(HeaderBlock);
                    break;
                case Mode.AddOrEdit:
                    EditCategoriesControl.Visibility = Visibility.Collapsed;
                    AssignCategoriesControl.Visibility = Visibility.Collapsed;
                    CategoryEditCtl.Visibility = Visibility.Visible;
                    ButtonManage.Visibility = Visibility.Collapsed;
                    ButtonDone.Visibility = Visibility.Collapsed;
                    ButtonAddCategory.Visibility = Visibility.Collapsed;
                    ButtonDelete.IsEnabled = false;
                    ButtonDelete.Visibility = Visibility.Collapsed;
                    ButtonSave.Visibility = Visibility.Visible;
                    ButtonCancel.Visibility = Visibility.Visible;
                    HeaderBlock.Text = (CurrentEditMode == EditMode.Add
                                            ? AppResourceManager.Current.GetString("CategoryEditPage_Header_Add")
                                            : AppResourceManager.Current.GetString("CategoryEditPage_Header_Edit"));
                    AnimateShowing(CategoryEditCtl);
                    AnimateShowing(HeaderBlock);
                    break;
                default:
                    EditCategoriesControl.Visibility = Visibility.Collapsed;
                    AssignCategoriesControl.Visibility = Visibility.Visible;
                    CategoryEditCtl.Visibility = Visibility.Collapsed;
                    ButtonManage.Visibility = Visibility.Visible;
                    ButtonDone.Visibility = Visibility.Visible;
                    ButtonAddCategory.Visibility = Visibility.Collapsed;
                    
                    EditCategoriesControl.Opacity = 0;
                    ButtonDelete.Visibility = Visibility.Collapsed;
                    ButtonSave.Visibility = Visibility.Collapsed;
                    ButtonCancel.Visibility = Visibility.Collapsed;
                    HeaderBlock.Text = AppResourceManager.Current.GetString("AssignCategoriesPage_Header");
                    AnimateShowing(AssignCategoriesControl);
                    AnimateShowing(HeaderBlock);
                    break;
            }
        }

        private void AnimateShowing(DependencyObject control)
        {
            var showStory = new DoubleAnimation
                {
                    From = 0,
                    To = 1,
                    Duration = new Duration(TimeSpan.FromMilliseconds(500))
                };
            Storyboard.SetTarget(showStory, control);
            Storyboard.SetTargetProperty(showStory, "Opacity");
            var stryboard = new Storyboard();
            stryboard.Children.Add(showStory);
            stryboard.Begin();
        }

        private void AddCategoryClickHandler(object sender, RoutedEventArgs e)
        {
            Action action = () =>
            {
                CurrentEditMode = EditMode.Add;
                CategoryEditCtl.IsNew = true;
                SwitchMode(Mode.AddOrEdit);
            };

            var up = InAppItemsManager.Current.GetItemById(CustomsCategoriesItemId);
            if (up.PurchaseState == InAppItem.State.NotPurchased || up.PurchaseState == InAppItem.State.Unknown)
            {
                InAppManager.Current.ShowCombinedPurchaseOffer(CustomsCategoriesItemId, action, null);
            }
            else
            {
                action();
            }
        }

        private void EditCategoriesSelectionChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            var listView = (ListView)sender;
            ButtonDelete.IsEnabled = listView.SelectedItems.Count > 0;
        }

        private void DeleteClickHandler(object sender, RoutedEventArgs e)
        {
            SwitchToDeleteConfirmation();
        }

        
        private async void YesDeleteClickHandler(object sender, RoutedEventArgs e)
        {
            SwitchBackFromDeleteConfirmation();
            await EditCategoriesControl.Delete();
            AssignCategoriesControl.ReloadCategories();
        }

        private void SaveClickHandler(object sender, RoutedEventArgs e)
        {
            CategoryEditCtl.Save();
            EditCategoriesControl.BindCollection();
            AssignCategoriesControl.ReloadCategories();
            SwitchMode(PreviousMode);
        }

        private void CancelClickHandler(object sender, RoutedEventArgs e)
        {
            SwitchMode(PreviousMode);
        }

        private void CategoryNameGotFocusHandler(object sender, RoutedEventArgs e)
        {
            ((Storyboard)Resources["AppBarUpStory"]).Begin();
            _toolBarIsUp = true;
        }

        private void CategoryLostFocusHandler(object sender, EventArgs e)
        {
            ((Storyboard)Resources["AppBarDownStory"]).Begin();
            _toolBarIsUp = false;
        }

        private void NameChangedHandler(object sender, TextChangedEventArgs e)
        {
            ButtonSave.IsEnabled = !string.IsNullOrEmpty(((TextBox)sender).Text);
        }

        private void EditClickHandler(object sender, Category e)
        {
            CurrentEditMode = EditMode.Edit;
            CategoryEditCtl.IsNew = false;
            CategoryEditCtl.Category = e;
            SwitchMode(Mode.AddOrEdit);
        }

        private void NoDeleteClickHandler(object sender, RoutedEventArgs e)
        {
            SwitchBackFromDeleteConfirmation();
        }

        private void SwitchToDeleteConfirmation()
        {
            ConfirmationPanel.Visibility = Visibility.Visible;
            ButtonYesDelete.Visibility = Visibility.Visible;
            ButtonNoDelete.Visibility = Visibility.Visible;
            ButtonDelete.Visibility = Visibility.Collapsed;
            ButtonAddCategory.Visibility = Visibility.Collapsed;
            AnimateShowing(ButtonYesDelete);
            AnimateShowing(ButtonNoDelete);
            AnimateShowing(ConfirmationPanel);
        }

        private void SwitchBackFromDeleteConfirmation()
        {
            ConfirmationPanel.Visibility = Visibility.Collapsed;
            ButtonYesDelete.Visibility = Visibility.Collapsed;
            ButtonNoDelete.Visibility = Visibility.Collapsed;
            ButtonDelete.Visibility = Visibility.Visible;
            ButtonAddCategory.Visibility = Visibility.Visible;
            AnimateShowing(ButtonDelete);
            AnimateShowing(ButtonAddCategory);
        }

        [
            DebuggerNonUserCode, 
            GeneratedCode(
                "Microsoft.Windows.UI.Xaml.Build.Tasks",
                " 4.0.0.0"
                )]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("ms-appx:///Categories/CategoriesFlyout.xaml"), 
                ComponentResourceLocation.Application
                );
            BottomAppBar = (AppBar)FindName("BottomAppBar");
            AppBarTTransform = (TranslateTransform)FindName("AppBarTTransform");
            ConfirmationPanel = (StackPanel)FindName("ConfirmationPanel");
            ButtonDone = (Button)FindName("ButtonDone");
            ButtonManage = (Button)FindName("ButtonManage");
            ButtonAddCategory = (Button)FindName("ButtonAddCategory");
            ButtonDelete = (Button)FindName("ButtonDelete");
            ButtonSave = (Button)FindName("ButtonSave");
            ButtonCancel = (Button)FindName("ButtonCancel");
            ButtonYesDelete = (Button)FindName("ButtonYesDelete");
            ButtonNoDelete = (Button)FindName("ButtonNoDelete");
            FlyoutContent = (StackPanel)FindName("FlyoutContent");
            AssignCategoriesControl = (AssignCategoriesControl)FindName("AssignCategoriesControl");
            CategoryEditCtl = (CategoryEditControl)FindName("CategoryEditCtl");
            EditCategoriesControl = (CategoriesControl)FindName("EditCategoriesControl");
            HeaderBlock = (TextBlock)FindName("HeaderBlock");
        }

        [
            DebuggerNonUserCode, 
            GeneratedCode(
                "Microsoft.Windows.UI.Xaml.Build.Tasks",
                " 4.0.0.0"
                )]
        public void Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((ButtonBase)target).Click += ButtonDoneClickHandler;
                    break;
                case 2:
                    ((ButtonBase)target).Click += ButtonManageCategoriesClickHandler;
                    break;
                case 3:
                    ((ButtonBase)target).Click += AddCategoryClickHandler;
                    break;
                case 4:
                    ((ButtonBase)target).Click += DeleteClickHandler;
                    break;
                case 5:
                    ((ButtonBase)target).Click += SaveClickHandler;
                    break;
                case 6:
                    ((ButtonBase)target).Click += CancelClickHandler;
                    break;
                case 7:
                    ((ButtonBase)target).Click += YesDeleteClickHandler;
                    break;
                case 8:
                    ((ButtonBase)target).Click += NoDeleteClickHandler;
                    break;
                case 9:
                    ((AssignCategoriesControl)target).AddClick += AddCategoryClickHandler;
                    break;
                case 10:
                    ((CategoryEditControl)target).NameGotFocus += CategoryNameGotFocusHandler;
                    ((CategoryEditControl)target).NameLostFocus += CategoryLostFocusHandler;
                    ((CategoryEditControl)target).NameChanged += NameChangedHandler;
                    break;
                case 11:
                    ((CategoriesControl)target).SelectionChanged += EditCategoriesSelectionChangedHandler;
                    ((CategoriesControl)target).EditClicked += EditClickHandler;
                    break;
                case 12:
                    ((ButtonBase)target).Click += BackClickedHandler;
                    break;
            }
            _contentLoaded = true;
        }

        
        private enum Mode
        {
            Assign = 0,
            EditCategoriesList = 1,
            AddOrEdit = 2,
        }

        private enum EditMode
        {
            Add,
            Edit
        }
    }
}
