using System;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace Nornelin.Controls.Popups
{
    public sealed partial class CustomDialogContent
    {
        /// <summary>
        /// The argument says which button closed the dialog, or Noting when it was closed in code.
        /// </summary>
        public event EventHandler<CustomMessageBoxResult> Dismissed;

        private void OnDismissed(CustomMessageBoxResult e)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot cause a null call.
            EventHandler<CustomMessageBoxResult> dismissed = Dismissed;
            if (dismissed != null) dismissed(this, e);
        }

        public CustomDialogContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reports Noting, the same result the caller gets when no button was pressed.
        /// </summary>
        public void Dismiss()
        {
            OnDismissed(CustomMessageBoxResult.Noting);
        }

        public void SetFirstButtonColored()
        {
            FirstButton.Background = Application.Current.Resources["Accent"] as Brush;
        }

        public void SetSecondButtonColored()
        {
            SecondButton.Background = Application.Current.Resources["Accent"] as Brush;
        }

        public String CheckBoxContent
        {
            get { return (string)OptionalCheckBox.Content; }
            // Setting any value, even null, makes the checkbox visible.
            set
            {
                OptionalCheckBox.Content = value;
                OptionalCheckBox.Visibility = Visibility.Visible;
            }
        }

        public bool IsChecked
        {
            get
            {
                // The checkbox can be in the third, indeterminate state (null), which is read as
                // unchecked.
                if (OptionalCheckBox.IsChecked != null)
                    return (bool)OptionalCheckBox.IsChecked;
                return false;
            }
        }

        public FrameworkElement OptionalContent
        {
            // Each assignment adds another child rather than replacing the previous one.
            set
            {
                OptionalContentPanel.Children.Add(value);
                OptionalContentPanel.Visibility = Visibility.Visible;
            }
        }

        public String Message
        {
            get { return MessageBlock.Text; }
            set { MessageBlock.Text = value; }
        }

        public bool IsRightButtonEnabled
        {
            set
            {
                // Collapses the button rather than disabling it, so a false value removes it from
                // the layout.
                SecondButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool IsLeftButtonEnabled
        {
            set 
            { 
                FirstButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public String RightButtonContent
        {
            get { return (string)SecondButton.Content; }
            set { SecondButton.Content = value; }
        }

        public String LeftButtonContent
        {
            get { return (string) FirstButton.Content; }
            set { FirstButton.Content = value; }
        }

        private void FirstButtonClickedHandler(object sender, RoutedEventArgs e)
        {
            OnDismissed(CustomMessageBoxResult.LeftButton);
        }

        private void SecondButtonClickedHandler(object sender, RoutedEventArgs e)
        {
            OnDismissed(CustomMessageBoxResult.RightButton);
        }
    }
}
