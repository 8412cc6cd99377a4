/*
 * Reports whether the user owns at least one in-app item. It asks InAppManager for every item with
 * its current state and checks whether any item is marked Purchased.
 */
using Nornelin.Api.Client;
using Callisto.Controls;
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace Nornelin.InAppPurchases
{
    public class InAppUtilities
    {
        public async static Task<bool> HasAnyPurchase()
        {
            return (await InAppManager.Current.GetItemsWithCurrentState())
                .Where(item => item.PurchaseState == InAppItem.State.Purchased)
                .Any();
        }
    }
}
