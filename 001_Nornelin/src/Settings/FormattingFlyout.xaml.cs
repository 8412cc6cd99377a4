/*
 * Settings flyout whose toggle switches read and write formatting options held on the shared
 * ContentSettings.Instance object. Each bindable bool property forwards straight to that object
 * and raises PropertyChanged. The Loaded handler makes this page the DataContext of the six
 * switches, so their bindings resolve to these properties. The setters for simple mode,
 * hyphenation and justification also raise private flags. When the hosting Popup closes, those
 * flags decide which follow-up ContentSettings call is made, if any. The back button closes the
 * Popup and returns to the settings pane.
 */
using Nornelin.Common;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace Nornelin.Settings
{
    public sealed partial class FormattingFlyout : LayoutAwarePage
                                         , INotifyPropertyChanged
    {
        public FormattingFlyout()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// There is no backing field, so the getter always reflects the shared setting. Header and
        /// footer changes set no flag, so closing the flyout triggers nothing for them.
        /// </summary>
        public bool HeaderIsOn
        {
            get
            {
                return ContentSettings.Instance.HeaderIsEnabled;
            }

            set
            {
                ContentSettings.Instance.HeaderIsEnabled = value;
                this.OnPropertyChanged("HeaderIsOn");
            }
        }

        public bool FooterIsOn
        {
            get
            {
                return ContentSettings.Instance.FooterIsEnabled;
            }

            set
            {
                ContentSettings.Instance.FooterIsEnabled = value;
                this.OnPropertyChanged("FooterIsOn");
            }
        }

        private bool simpleModeChanged = false;
        public bool SimpleModeIsOn
        {
            get
            {
                return ContentSettings.Instance.SimpleModeIsOn;
            }

            set
            {
                // This flag is raised on every set, even to the same value. On close it takes
                // precedence over the hyphenation and alignment flags.
                this.simpleModeChanged = true;
                ContentSettings.Instance.SimpleModeIsOn = value;
                this.OnPropertyChanged("SimpleModeIsOn");
            }
        }

        private bool hyphenationIsOnChanged = false;
        public bool HyphenationIsOn
        {
            get
            {
                return ContentSettings.Instance.HyphenationIsEnabled;
            }

            set
            {
                this.hyphenationIsOnChanged = true;
                ContentSettings.Instance.HyphenationIsEnabled = value;
                this.OnPropertyChanged("HyphenationIsOn");
            }
        }

        public bool UseEmbeddedCover
        {
            get { return ContentSettings.Instance.UseImbeddedCover; }
            set
            {
                ContentSettings.Instance.UseImbeddedCover = value;
                this.OnPropertyChanged("UseEmbeddedCover");
            }
        }

        private bool alignementChanged;
        public bool IsAlignmentJustify
        {
            get { return ContentSettings.Instance.TextIsJustified; }
            set
            {
                ContentSettings.Instance.TextIsJustified = value;
                // This flag is read together with hyphenationIsOnChanged when the flyout closes,
                // and either one leads to NotifySettingsAreSaved.
                this.alignementChanged = true;
                this.OnPropertyChanged("IsAlignmentJustify");
            }
        }



        /// Multicast event for property change notifications.
        public event PropertyChangedEventHandler PropertyChanged;

        // Checks if there are any subscribers to the PropertyChanged event and raises the event if at least one has 
        // subscribed.
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                // Raise the PropertyChanged event, passing the name of the property whose value has changed.
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Closes the hosting Popup if there is one. It then reopens the system settings pane
        /// unless the view is snapped.
        /// </summary>
        void BackClickedHandler(object sender, RoutedEventArgs e)
        {
            Popup parentPopup = this.Parent as Popup;
            if (parentPopup != null)
            {
                parentPopup.IsOpen = false;
            }

            // Если приложение не в прикреплённом режиме, снова показываем панель настроек.
            if (ApplicationView.Value != ApplicationViewState.Snapped)
            {
                Windows.UI.ApplicationSettings.SettingsPane.Show();
            }
        }

        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            // Each switch binds against this page, so toggling one runs the matching setter above.
            simpleModeSwitch.DataContext = this;
            alignJustifySwitch.DataContext = this;
            coverSwitch.DataContext = this;
            hyphenationSwitch.DataContext = this;
            pageHeaderSwitch.DataContext = this;
            pageFooterSwitch.DataContext = this;

            // The page must be the direct child of a Popup here, because the cast result is used
            // without a check.
            var parentPopup = this.Parent as Popup;
            parentPopup.Closed += this.FlyoutClosedHandler;
        }

        /// <summary>
        /// If simple mode was set, OnSimpleModeChanged is queued on this page's dispatcher at
        /// normal priority and awaited. Otherwise NotifySettingsAreSaved runs only if hyphenation
        /// or justification was set. For example, toggling both simple mode and hyphenation runs
        /// only the first branch.
        /// </summary>
        private async void FlyoutClosedHandler(object sender, object e)
        {
            if (this.simpleModeChanged)
            {
                await this.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, ContentSettings.Instance.OnSimpleModeChanged);
            }
            else if (this.hyphenationIsOnChanged || this.alignementChanged)
            {
                ContentSettings.Instance.NotifySettingsAreSaved();
            }
        }
    }
}
