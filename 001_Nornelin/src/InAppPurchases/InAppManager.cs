/*
 * Wraps the Windows Store licensing API to report whether the app and its products are licensed,
 * and runs the purchase flows that show dialogs, a wait screen and the store purchase UI. Each
 * item's purchase state lives in two places: the PurchaseState on the shared InAppItem objects
 * from InAppItemsManager.Current, and rows saved through InAppStatesManager under the product id.
 * GetItemsWithCurrentState reconciles the two once per session. It trusts stored states that are
 * determined and not expired, and asks the store about the rest when online. The cached
 * LicenseInformation and _stateIsChecked keep that work until ResetInappsData clears them. A
 * successful purchase goes through PaymentProcessedHandler, which runs the caller's success
 * callback, marks the bought item and, for packs and subscriptions, every GoldPackItem as
 * purchased, then reloads offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.Store;
using Windows.System.UserProfile;
using Windows.UI.Popups;
using Client.ELNONIX.Managers;
using Nornelin.Controls.Popups;
using Nornelin.Controls.Popups.WaitScreen;
using Nornelin.Localization;
using Client.ELNONIX.Objects;
using Reader.Shared.Utilities;

namespace Nornelin.InAppPurchases
{
    public class InAppManager
    {
        /// <summary>
        /// These product ids serve as keys into the store's ProductLicenses and ProductListings, as
        /// InAppItem ids and as ids of stored InAppState rows.
        /// </summary>
        public const string PreloadedBackgroundsInAppKey = "PreloadedPageBackgrounds"; 
        public const string CustomBackgroundsInAppKey = "CustomPageBackgrounds";
        public const string HighlightInAppKey = "Highlights";
        public const string NotesInAppKey = "Notes";
        public const string CustomCatsInAppKey = "CustomsCats";
        public const string GoldenPackInAppKey = "GoldenPack";
        public const string DiamondPackFullPriceKey = "DiamondPackFullPrice";
        public const string DiamondPackKey = "DiamondPack";
        public const string OneMoSubKey = "OneMoSub";
        public const string SixMoSubKey = "SixMoSub";
        public const string TextToSpeechInAppKey = "TextToSpeech";

        /// <summary>
        /// The instance is created eagerly, so every caller of Current shares the same cached
        /// license, _stateIsChecked flag and user id.
        /// </summary>
        private static readonly InAppManager _current = new InAppManager();
        public static InAppManager Current { get { return _current; } }

        /// <summary>
        /// GoldPackItem marks the items that are unlocked together when a pack or a subscription is
        /// bought.
        /// </summary>
        public enum ItemGroup
        {
            GoldPackItem,
            None
        }

        /// <summary>
        /// Loaded from CurrentApp on first access and set back to null by ResetInappsData, so the
        /// next read fetches a fresh license.
        /// </summary>
        private LicenseInformation _licenseInformation;

        private LicenseInformation LicenseInformation
        {
            get
            {
                if (_licenseInformation == null)
                {
                    _licenseInformation = CurrentApp.LicenseInformation;
                }
                return _licenseInformation;
            }
        }

        /// <summary>
        /// True only while the app license is active and still a trial.
        /// </summary>
        public bool IsTrial
        {
            get
            {
                return LicenseInformation.IsActive && LicenseInformation.IsTrial;
            }
        }

        /// <summary>
        /// TimeSpan.Days truncates toward zero, so 2 days and 20 hours left gives 2. When the app
        /// is not on trial the result is 0.
        /// </summary>
        public int DaysRemainingInTrial
        {
            get
            {
                if (IsTrial)
                {
                    return (LicenseInformation.ExpirationDate - DateTime.Now).Days;
                }
                
                return 0;
            }
        }
        
        /// <summary>
        /// Loads the listing from the store on every call without caching, and returns null when
        /// the key is not among the product listings.
        /// </summary>
        public async Task<ProductListing> GetListingInfo(string key)
        {
            var listings = await CurrentApp.LoadListingInformationAsync();
            return listings.ProductListings.ContainsKey(key) ? listings.ProductListings[key] : null;
        }

        /// <summary>
        /// The cached license and the check flag are cleared before the items are rebuilt, so the
        /// next GetItemsWithCurrentState call rereads every state.
        /// </summary>
        public void ReinitializeItems()
        {
            ResetInappsData();
            InAppItemsManager.Current.InitializeItems();
        }

        /// <summary>
        /// Stored states that are set (above zero) but not Purchased are rewritten as Unknown.
        /// IsItemStateDetermined then treats them as undetermined, so the next state check asks the
        /// store about them again. Purchased rows and rows with a state of zero or less are left as
        /// they are.
        /// </summary>
        public async Task ReloadPurchasesSate()
        {
            var manager = new InAppStatesManager();
            InAppItem[] items = InAppItemsManager.Current.Items;

            foreach (InAppItem item in items)
            {
                InAppState state = await manager.Get(item.ProductId);

                if (state != null && state.State > 0 && state.State != (int)InAppItem.State.Purchased)
                {
                    state.State = (int) InAppItem.State.Unknown;
                    await manager.InsertOrUpdate(state);
                }
            }

            ReinitializeItems();
        }

        public void ResetInappsData()
        {
            _licenseInformation = null;
            _stateIsChecked = false;
        }

        /// <summary>
        /// Answers from the IsActive flag of the cached product license, so the answer reflects the
        /// license as it was when cached until ResetInappsData clears it.
        /// </summary>
        public async Task<bool> IsItemPurchased(string productKey, string fortumoServiceId)
        {
            return LicenseInformation.ProductLicenses[productKey].IsActive;
        }

        /// <summary>
        /// Opens the store purchase UI for one product, then reads the license again. Any exception
        /// gives false, and so does a request that leaves the product license inactive.
        /// </summary>
        public async Task<bool> ShowPurchaseOffer(string productId)
        {
           try
            {
                await CurrentApp.RequestProductPurchaseAsync(productId, false);
                return LicenseInformation.ProductLicenses[productId].IsActive;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// After the app purchase request, true only when the app license is active and no longer a
        /// trial; any exception gives false.
        /// </summary>
        public async Task<bool> ShowAppPurchaseOffer()
        {
            try
            {
               await CurrentApp.RequestAppPurchaseAsync(false);
               return LicenseInformation.IsActive && !LicenseInformation.IsTrial;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Runs a single-product purchase inside the wait screen, with the work handed to
        /// WaitScreenDispatcher as TaskToPerform and then shown. When online and the purchase
        /// succeeds, PaymentProcessedHandler runs and the screen is hidden. Every other outcome,
        /// including no connection, hides the screen and calls failureAction.
        /// </summary>
        private void ShowBasicStoreWindow(InAppItem item, Action successAction, Action failureAction)
        {
            Action task = async () =>
                {
                    await Task.Delay(500);

                    if (WebUtilities.IsInternetAvailable())
                    {
                        bool isSuccess = await ShowPurchaseOffer(item.ProductId);

                        // The early return after a success is what keeps failureAction from also
                        // running.
                        if (isSuccess)
                        {
                            await PaymentProcessedHandler(successAction, item);
                            WaitScreenDispatcher.Current.Hide();
                            return;
                        }
                    }
                    else
                    {
                        await ShowInternetError();
                    }

                    WaitScreenDispatcher.Current.Hide();
                    if (failureAction != null) failureAction();
                };

            WaitScreenDispatcher.Current.TaskToPerform = task;
            WaitScreenDispatcher.Current.Show();

        }

        /// <summary>
        /// Decides whether a purchase prompt is needed at all. A missing item or a pending
        /// transaction shows a message and returns false. An item already Purchased in memory, or
        /// whose store license is active, runs successAction at once and returns false, so callers
        /// treat an owned item like a completed purchase without prompting. Only a found, not
        /// pending, not owned item gives true.
        /// </summary>
        private async Task<bool> IsItemOkToShowOffer(InAppItem item, Action successAction)
        {
            if (item == null)
            {
                await new MessageDialog("Sorry, item not found", "Error").ShowAsync();
                return false;
            }

            if (item.PurchaseState == InAppItem.State.Pending)
            {
                await new MessageDialog(AppResourceManager.Current.GetString("InAppManager_PendingTransactionMessage"), AppResourceManager.Current.GetString("MsgBox_Info_Header")).ShowAsync();
                return false;
            }

            bool isItemPurchased = item.PurchaseState == InAppItem.State.Purchased;

            if (!isItemPurchased)
            {
                isItemPurchased = await IsItemPurchased(item.ProductId, item.FortumoServiceId);
                
            }

            if (isItemPurchased)
            {
                if (successAction != null) successAction();
                return false;
            }

            return true;
        }

        /// <summary>
        /// As an async void method it cannot be awaited, and its outcome reaches the caller only
        /// through the two callbacks.
        /// </summary>
        public async void ShowSimplePurchaseOffer(string productId, Action successAction, Action failureAction)
        {
            InAppItem item = InAppItemsManager.Current.GetItemById(productId);

            bool canContinue = await IsItemOkToShowOffer(item, successAction);

            if(!canContinue)
                return;

            ShowBasicStoreWindow(item, successAction, failureAction);
        }

        /// <summary>
        /// Before the first full state check, every item's state is refreshed. The item with the
        /// same id in the refreshed array replaces the one looked up earlier, so the pending and
        /// owned tests below use current data.
        /// </summary>
        public async void ShowCombinedPurchaseOffer(string productId, Action successAction, Action failureAction)
        {
            InAppItem item = InAppItemsManager.Current.GetItemById(productId);

            if (!_stateIsChecked)
            {
                InAppItem[] items = await GetItemsWithCurrentState();
                var temp = items.Where(it => it.ProductId == productId);
                if (temp.Any())
                    item = temp.First();

            }

            bool itemCanShown = await IsItemOkToShowOffer(item, successAction);
            
            if (!itemCanShown)
                return;


            // A user with no purchase at all is sent to the subscription popup instead of the
            // single-item offer.
            var hasAnyPurchase = await InAppUtilities.HasAnyPurchase();
           
            if (!hasAnyPurchase)
            {
                ShowSubscriptionOffer(() =>
                    {
                        if (successAction != null) successAction();
                    }, failureAction);

                return;
            }

            // Reaching this point means IsItemOkToShowOffer returned true, so item is not null.
            // Only FirstButton, the unlock button, starts a purchase. Any other result still
            // passes through the wait screen, which is then hidden, and failureAction is called.
            DialogManager.ShowMessage(AppResourceManager.Current.GetString("InAppManager_PremiumHeader"), item.Description, (s, res) =>
                {
    
                    Action action = async () =>
                    {
                        await Task.Delay(500);
                        if (res == DialogManager.Result.FirstButton)
                        {
                            if (WebUtilities.IsInternetAvailable())
                            {
                                var isSuccess = await ShowPurchaseOffer(productId);

                                if (isSuccess)
                                {
                                    await PaymentProcessedHandler(successAction, item);
                                    WaitScreenDispatcher.Current.Hide();
                                    return;
                                }

                            }
                            else
                            {
                                await ShowInternetError();
                            }

                        }

                        WaitScreenDispatcher.Current.Hide();
                        if(failureAction!=null) failureAction();
                    };
                    
                    WaitScreenDispatcher.Current.TaskToPerform = action;
                    WaitScreenDispatcher.Current.Show();
                }, "", AppResourceManager.Current.GetString("InAppManager_PremiumUnlockButton"), AppResourceManager.Current.GetString("Cancel_Button"), GetPreview(item, successAction, failureAction, item.FortumoSecretId, item.FortumoServiceId));

        }

        /// <summary>
        /// Caches the Base64 of the UTF-8 bytes of the user's display name; for example, "Ann" has
        /// bytes 41 6E 6E and encodes as "QW5u". The async lookup is run synchronously and any
        /// error is swallowed. An empty name or a failed lookup returns null, and because null is
        /// not cached the lookup runs again on the next read.
        /// </summary>
        public string UserId
        {
            get
            {
                if (!string.IsNullOrEmpty(_userId))
                    return _userId;

                AsyncUtilities.RunSync(async () =>
                {
                    try
                    {
                        string name = await UserInformation.GetDisplayNameAsync();

                        if (!string.IsNullOrEmpty(name))
                        {
                            _userId = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(name));
                        }
                    }
                    catch
                    {

                    }

                });
                return _userId;
            }
        }
        
        /// <summary>
        /// The redeem-code button is shown only on the golden pack's preview.
        /// </summary>
        private InAppPreview GetPreview(InAppItem item, Action successAction, Action failureAction, string fortumoSecretId, string fortumoServiceId)
        {
            var preview = new InAppPreview
            {
                Margin = new Windows.UI.Xaml.Thickness(12, 0, 0, 0),
                ImagePath = item.PreviewImagePath,
                ShowRedeemCodeButton = item.ProductId == GoldenPackInAppKey
            };

            return preview;
        }

        /// <summary>
        /// The caller's successAction runs before any state is saved. Golden and diamond packs mark
        /// the bought item and then every GoldPackItem, which goes through GetItemsWithCurrentState
        /// and may query the store on first use. Subscriptions get a local expiry of now plus 31 or
        /// 366 days, stored on the item and on every GoldPackItem. Every item that is not a
        /// subscription is marked purchased without an expiry, and then the offers are reloaded.
        /// </summary>
        private async Task PaymentProcessedHandler(Action successAction, InAppItem item)
        {
            if (successAction != null)
                successAction();

            if (item.ProductId == GoldenPackInAppKey || item.ProductId == DiamondPackKey || item.ProductId == DiamondPackFullPriceKey)
            {
                await MarkPurchasedOneItem(item);
                await MarkPurchasedGoldenPackItems();
            }
            

            if (item.ProductId == OneMoSubKey)
            {
                DateTime expirationDate = DateTime.Now;
                expirationDate = expirationDate.AddDays(31);
                await MarkPurchasedOneItem(item, expirationDate);
                await MarkPurchasedAllSubscriptionItems(expirationDate);
            }

            if (item.ProductId == SixMoSubKey)
            {
                DateTime expirationDate = DateTime.Now;
                expirationDate = expirationDate.AddDays(366);
                await MarkPurchasedOneItem(item, expirationDate);
                await MarkPurchasedAllSubscriptionItems(expirationDate);
            }

           
            if (item.ProductId != OneMoSubKey && item.ProductId != SixMoSubKey)
            {
                await MarkPurchasedOneItem(item);
            }

             await Nornelin.DataModel.BookShelfDataSource.ReloadOffersS();
        }

        /// <summary>
        /// Updates the shared item object and saves a Purchased row with no ValidThrough, so this
        /// state never expires through GetSubscriptionChecked.
        /// </summary>
        private async Task MarkPurchasedOneItem(InAppItem item)
        {
            item.PurchaseState = InAppItem.State.Purchased;
            var manager = new InAppStatesManager();
            await manager.InsertOrUpdate(new InAppState { Id = item.ProductId, State = (int)InAppItem.State.Purchased });
        }

        /// <summary>
        /// The expiry is written with the en-US culture, and ConvertValidThroughToDate parses it
        /// with that same culture, so the round trip does not depend on the device's culture.
        /// </summary>
        private async Task MarkPurchasedOneItem(InAppItem item, DateTime validThrough)
        {
            item.PurchaseState = InAppItem.State.Purchased;
            var manager = new InAppStatesManager();
            await manager.InsertOrUpdate(new InAppState { Id = item.ProductId, State = (int)InAppItem.State.Purchased, ValidThrough = validThrough.ToString(new System.Globalization.CultureInfo("en-US")) });
        }

        public async Task MarkPurchasedGoldenPackItems()
        {
            var items = await GetGoldPackItems();

            foreach (var item in items)
            {
                await MarkPurchasedOneItem(item);
            }
        }

        private async Task<IEnumerable<InAppItem>> GetGoldPackItems()
        {
            InAppItem[]  items= await GetItemsWithCurrentState();
            return items.Where(it => it.Group == ItemGroup.GoldPackItem);
        }

        /// <summary>
        /// The items marked here come from the GoldPackItem group, and each one gets the same
        /// expiry.
        /// </summary>
        public async Task MarkPurchasedAllSubscriptionItems(DateTime validThrough)
        {
            var items = await GetGoldPackItems();
            foreach (var item in items)
            {
                await MarkPurchasedOneItem(item, validThrough);
            }
        }

        private static async Task ShowInternetError()
        {
            var dialog = new MessageDialog(AppResourceManager.Current.GetString("InAppManager_PremiumCantPurchaseMessage"),
                AppResourceManager.Current.GetString("MsgBox_ErrorHeader"));
            await dialog.ShowAsync();
        }

        /// <summary>
        /// When ValidThrough parses to a moment already past, the state is set to Unknown on the
        /// object only, not saved, so the caller falls back to a store check. A string that fails
        /// to parse gives MinValue and leaves the state untouched.
        /// </summary>
        private InAppState GetSubscriptionChecked(InAppState state)
        {
            if (state != null && !string.IsNullOrEmpty(state.ValidThrough))
            {
                DateTime date = ConvertValidThroughToDate(state.ValidThrough);
                if (date != DateTime.MinValue && date < DateTime.Now)
                {
                    state.State = (int)InAppItem.State.Unknown;
                }
            }

            return state;
        }

        /// <summary>
        /// When TryParse fails it sets result to DateTime.MinValue, which is the value callers test
        /// for.
        /// </summary>
        private DateTime ConvertValidThroughToDate(string validThroughStr)
        {
            var dateTimeStyles = System.Globalization.DateTimeStyles.None;
            DateTime result = DateTime.MinValue;
             DateTime.TryParse(validThroughStr, new System.Globalization.CultureInfo("en-US"), dateTimeStyles, out result);
            return result;
        }

        /// <summary>
        /// A state counts as determined when it exists and is not Unknown, Pending or Fail;
        /// Purchased and NotPurchased both count.
        /// </summary>
        private bool IsItemStateDetermined(InAppState state)
        {
           return state != null && state.State != (int)InAppItem.State.Unknown &&
                                       state.State != (int)InAppItem.State.Pending &&
                                       state.State != (int)InAppItem.State.Fail;
        }

        /// <summary>
        /// Returns the expiry date of the store's cached license for the product.
        /// </summary>
        private DateTime GetSubscriptionLifeTime(string productKey, string fortumoServiceId)
        {
            return LicenseInformation.ProductLicenses[productKey].ExpirationDate.DateTime;
        }

        /// <summary>
        /// Each MarkPurchasedOneItem call is started without being awaited, so this method returns
        /// before the in-memory and stored updates are known to be done.
        /// </summary>
        public void MarkPurchasedAllSubscriptionUncheckedItems(DateTime validThrough)
        {
            foreach (var item in InAppItemsManager.Current.Items.Where(it=>it.Group==ItemGroup.GoldPackItem))
            {
                    MarkPurchasedOneItem(item, validThrough);
            }
        }

        /// <summary>
        /// Set once any item has been checked against the store. While it is set,
        /// GetItemsWithCurrentState returns the items as they stand without any lookups.
        /// </summary>
        private bool _stateIsChecked = false;
        private string _userId;

        /// <summary>
        /// For each item, a stored state that is determined and not expired is copied into
        /// PurchaseState. Any other item is checked against the store license when online and
        /// saved. Afterwards the GoldPackItems get a subscription expiry or, when a permanent pack
        /// is owned, a plain Purchased state. Offline, undetermined items keep their current
        /// in-memory state.
        /// </summary>
        public async Task<InAppItem[]> GetItemsWithCurrentState()
        {
            if (_stateIsChecked) return InAppItemsManager.Current.Items;

            bool internetEstablished=false;
            bool flagChecked=false;
            var manager = new InAppStatesManager();
            bool hasGoldItem = false;
            DateTime subscriptionFinishDate = DateTime.MinValue;
            var items = InAppItemsManager.Current.Items;

            foreach (var item in items)
            {
                var state = await manager.Get(item.ProductId);
         
                InAppState subscriptionState = GetSubscriptionChecked(state);

                if (IsItemStateDetermined(subscriptionState))
                {
                    item.PurchaseState = (InAppItem.State)subscriptionState.State;

                    continue;
                }

                // Connectivity is tested at most once per call, and only when the first
                // undetermined item needs it.
                if (!flagChecked)
                {
                    internetEstablished = WebUtilities.IsInternetAvailable();
                    flagChecked = true;
                }

                // Offline, the item keeps whatever PurchaseState it already had, and nothing is
                // saved for it.
                if(!internetEstablished) continue;

                   item.PurchaseState = await IsItemPurchased(item.ProductId, item.FortumoServiceId)
                        ? InAppItem.State.Purchased
                        : InAppItem.State.NotPurchased;
                   // The flag is set only after a store lookup. A run where every item was
                   // determined, or where the device was offline, leaves it false, so the next
                   // call runs the whole check again.
                   _stateIsChecked = true;

                // When both subscriptions are purchased, the one later in the items array sets the
                // expiry used below.
                if (item.ProductId == OneMoSubKey || item.ProductId == SixMoSubKey)
                {
                    if (item.PurchaseState == InAppItem.State.Purchased)
                    {
                         subscriptionFinishDate = GetSubscriptionLifeTime(item.ProductId, item.FortumoServiceId);
                     }
                }

                  if (item.ProductId == GoldenPackInAppKey || item.ProductId == DiamondPackKey || item.ProductId == DiamondPackFullPriceKey)
                  {
                      if (item.PurchaseState == InAppItem.State.Purchased)
                      {
                          hasGoldItem = true;
                      }
                  }
                // The saved row from the store result carries no ValidThrough, so a
                // store-confirmed subscription row does not expire through GetSubscriptionChecked.
                await manager.InsertOrUpdate(new InAppState { Id = item.ProductId, State = (int)item.PurchaseState });
            }

            // Every GoldPackItem gets the store's subscription expiry as its ValidThrough.
            if (subscriptionFinishDate != DateTime.MinValue)
            {
                MarkPurchasedAllSubscriptionUncheckedItems(subscriptionFinishDate);
            }

            // Owning a permanent pack marks every GoldPackItem that is not yet Purchased and saves
            // it with no expiry.
            if (hasGoldItem)
            {
                var items1 = InAppItemsManager.Current.Items.Where(it => it.Group == ItemGroup.GoldPackItem);
                
                    foreach (var item in items1)
                        {
                            if (item.PurchaseState == InAppItem.State.Purchased) continue;
                            item.PurchaseState = InAppItem.State.Purchased;
                            await manager.InsertOrUpdate(new InAppState { Id = item.ProductId, State = (int)item.PurchaseState });
                        }
               
            }

            return InAppItemsManager.Current.Items;
        }

        /// <summary>
        /// OneMo, SixMo and Unlim each lead to the basic store window for the one-month, six-month
        /// and full-price diamond products. Cancel calls failureAction, and any other result does
        /// nothing.
        /// </summary>
        public void ShowSubscriptionOffer(Action successAction, Action failureAction)
        {
            var SubscriptionPopup= new Controls.Subscription.SubscriptionPopup();
            SubscriptionPopup.Closed += (sender, result) =>
            {
                switch (result)
                {
                
                    case Controls.Subscription.SubscriptionPopup.ClosedResult.OneMo:
                        InAppItem item1 = InAppItemsManager.Current.GetItemById(InAppManager.OneMoSubKey);
                         ShowBasicStoreWindow(item1,successAction, failureAction);
                        break;
                    case Controls.Subscription.SubscriptionPopup.ClosedResult.SixMo:
                        InAppItem item2 = InAppItemsManager.Current.GetItemById(InAppManager.SixMoSubKey);
                        ShowBasicStoreWindow(item2,successAction, failureAction);
                        break;
                    case Controls.Subscription.SubscriptionPopup.ClosedResult.Unlim:
                        InAppItem item3 = InAppItemsManager.Current.GetItemById(InAppManager.DiamondPackFullPriceKey);
                        ShowBasicStoreWindow(item3,successAction, failureAction);
                        break;
                    case Controls.Subscription.SubscriptionPopup.ClosedResult.Cancel:
                        if (failureAction != null) failureAction();
                        break;
                }
            };
            SubscriptionPopup.Show();            
        }
    }
}
