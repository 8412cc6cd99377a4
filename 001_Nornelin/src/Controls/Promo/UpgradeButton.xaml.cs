using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Nornelin.Controls.Promo
{
    public sealed partial class UpgradeButton
    {
        /// <summary>
        /// This part of the control only loads its XAML layout.
        /// </summary>
        public UpgradeButton()
        {
            InitializeComponent();
        }
    }
}
