namespace DevSesh.Controllers;

#region Using
using Plugin.InAppBilling;
using Plugin.MauiMTAdmob;
#endregion

public class AdController
{
    #region Properties
    public bool IAP_AdsRemoved { get; set; }
    public string ProUpgrade_ProductId { get; } = "devsesh_pro";
    public int MaxProjectsBeforePro { get; } = 3;

    // placeholder ids, not real ad units
    public string admob_bannerID_Android { get; } = "placeholder-banner-android";
    public string admob_interstitialID_Android { get; } = "placeholder-interstitial-android";

    // ad actions counted until an interstitial is shown
    private int ad_actions;
    private const int ad_actions_threshold = 10;
    #endregion

    public void Init()
    {
        IAP_AdsRemoved = false;
        ad_actions = 0;
    }

    #region In-App Purchases
    // ads stay removed when the store says the user owns Pro
    public async Task RestoreIAP()
    {
        IInAppBilling billing = CrossInAppBilling.Current;
        try
        {
            if (await billing.ConnectAsync())
            {
                IEnumerable<InAppBillingPurchase> purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
                IAP_AdsRemoved = purchases?.Any(x => x.ProductId == ProUpgrade_ProductId) == true;
            }
        }
        catch { } // store not reachable: keep what we know
        finally
        {
            try { await billing.DisconnectAsync(); } catch { }
        }
    }

    // (true, thank you) on success, else (false, why)
    public async Task<(bool, string)> PurchaseItem(string productId)
    {
        IInAppBilling billing = CrossInAppBilling.Current;
        try
        {
            if (!await billing.ConnectAsync())
                return (false, "Could not connect to the store, please try again later.");

            InAppBillingPurchase purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase);
            if (purchase == null)
                return (false, "The purchase was not completed.");

            IAP_AdsRemoved = true;
            return (true, "Thank you for upgrading to DevSesh Pro!");
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
        finally
        {
            try { await billing.DisconnectAsync(); } catch { }
        }
    }
    #endregion

    #region Ads
    // every action counts, at the threshold an interstitial is shown and counting starts again
    public void AdActionClicked(int value)
    {
        ad_actions += value;
        if (ad_actions < ad_actions_threshold) return;

        CrossMauiMTAdmob.Current.LoadInterstitial(admob_interstitialID_Android);
        if (CrossMauiMTAdmob.Current.IsInterstitialLoaded())
            CrossMauiMTAdmob.Current.ShowInterstitial();

        ad_actions = 0;
    }
    #endregion
}
