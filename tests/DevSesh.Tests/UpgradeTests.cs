// The Upgrade page and popup, ads, restore and the confirmation popup, on the billing and ad stand-ins.
using CommunityToolkit.Maui.Views;
using DataLibrary.Models;
using DevSesh.Custom_Controls;
using Plugin.InAppBilling;
using Plugin.MauiMTAdmob;
using Xunit;

namespace DevSesh.Tests;

public class UpgradeTests : PhoneTest
{
    /// <summary>
    /// Alert text expected after tapping Upgrade Now without a paid purchase, from either the
    /// Upgrade page or the upgrade popup.
    /// </summary>
    const string Declined = "*** Alert: \"Error\" Payment declined";

    [Fact]
    public void UpgradePage_UnpaidPurchase_ShowsTheError_AndReenablesTheButton()
    {
        StartAsGuest();
        string screen = Run("menu", "tap Upgrade");
        Assert.Contains("[Upgrade Now]   #Upgrade_Button", screen);
        Assert.DoesNotContain("Thank you for your support!", screen);

        screen = Run("tap Upgrade Now");
        // The button stays disabled while the declined alert is open and is enabled again only
        // after the alert is answered.
        Assert.Contains("[Upgrade Now] (disabled)", screen);
        Assert.Contains(Declined, screen);

        screen = Run("answer Close");
        Assert.Contains("[Upgrade Now]   #Upgrade_Button", screen);
        Assert.DoesNotContain("popup", screen);
        // IAP_AdsRemoved is read on the UI thread through phone.OnUi, and an unpaid purchase must
        // leave it false.
        Assert.False(phone.OnUi(() => App.ad_controller.IAP_AdsRemoved));
    }

    [Fact]
    public void UpgradePage_Offline_ShowsTheConnectivityAlert_AndAttemptsNoPurchase()
    {
        StartAsGuest();
        // Going offline before the tap makes the page show the connectivity alert in place of a
        // purchase attempt.
        string screen = Run("menu", "tap Upgrade", "offline", "tap Upgrade Now");
        Assert.Contains("*** Alert: \"No Internet Connection\"", screen);

        // a purchase attempt would answer with the declined alert
        screen = Run("answer OK");
        Assert.DoesNotContain("***", screen);
        Assert.DoesNotContain("popup", screen);
        Assert.Contains("[Upgrade Now]   #Upgrade_Button", screen);
    }

    [Fact]
    public void UpgradePopup_OpensAtTheProjectLimit_AndFromUpload_MaybeLaterCloses()
    {
        Start();
        // Seeding fills the free project quota, so New Project opens the upgrade popup in place of
        // the new project page.
        SeedProjects();
        string screen = Run("tap Continue as Guest", "tap New Project");
        Assert.Contains("=== DashboardPage", screen);
        Assert.Contains("--- popup Popup_UpgradePage", screen);

        Assert.Contains(Declined, Run("tap Upgrade Now"));
        screen = Run("answer Close");
        // The popup stays open after the declined alert is closed, so Maybe Later is the step that
        // dismisses it.
        Assert.Contains("--- popup Popup_UpgradePage", screen);
        Assert.DoesNotContain("popup", Run("tap Maybe Later"));

        // Without Pro, Upload Data opens the same upgrade popup over the settings page, and Maybe
        // Later returns to that page.
        screen = Run("menu", "tap Settings", "tap Upload Data");
        Assert.Contains("--- popup Popup_UpgradePage", screen);
        screen = Run("tap Maybe Later");
        Assert.Contains("=== SettingsPage", screen);
        Assert.DoesNotContain("popup", screen);
    }

    [Fact]
    public void Ads_TheDashboardShowsOneBanner_NotStackedOnReturn_AndRecordsIt()
    {
        string screen = StartAsGuest();
        // Exactly one banner line must appear, and showing it writes a DISPLAYED_AD entry for the
        // dashboard to the phone's activities log.
        Assert.Single(Banners(screen));
        Assert.Contains("DISPLAYED_AD Page: DashboardPage", File.ReadAllText(Path.Combine(root, "phone1", "AppData", "activities.log")));

        // Leaving and returning to the dashboard must not add a second banner to the ad container.
        screen = Run("menu", "tap Settings", "menu", "tap Dashboard");
        Assert.Contains("=== DashboardPage", screen);
        Assert.Single(Banners(screen));
        // The container's single child is checked for the banner ad id and a height of 50.
        var banner = phone.OnUi(() => AdContainer().Children.Cast<Plugin.MauiMTAdmob.Controls.MTAdView>().Single());
        Assert.Equal("placeholder-banner-android", banner.AdsId);
        Assert.Equal(50, banner.HeightRequest);
    }

    [Fact]
    public void Ads_CreatingAProjectShowsAnInterstitial_AndActionsPastTheThresholdShowOne_ThenCountAgain()
    {
        StartAsGuest();
        string screen = Run("tap New Project", "type Project Name Alpha", "tap Create Project");
        Assert.Contains("\"Alpha\"", screen);
        Assert.Contains("Ad shown: interstitial placeholder-interstitial-android", screen);

        // Interstitial count taken after project creation, so nine more actions below the
        // threshold must leave it unchanged.
        int shown = CrossMauiMTAdmob.InterstitialsShown.Count;
        phone.OnUi(() => App.ad_controller.AdActionClicked(9));
        Assert.Equal(shown, CrossMauiMTAdmob.InterstitialsShown.Count);

        // the tenth action: resetting the colours
        Run("menu", "tap Settings", "tap Reset Color Scheme");
        // Confirming the reset is the tenth action past the snapshot, so exactly one interstitial
        // is shown.
        Assert.Contains("Ad shown: interstitial", Run("answer Yes"));
        Assert.Equal(shown + 1, CrossMauiMTAdmob.InterstitialsShown.Count);

        // The action count starts again after an interstitial, so another nine actions show none.
        phone.OnUi(() => App.ad_controller.AdActionClicked(9));
        Assert.Equal(shown + 1, CrossMauiMTAdmob.InterstitialsShown.Count);
    }

    [Fact]
    public void Restore_ATestsPurchaseUnlocksPro_OnTheNextCheck()
    {
        Assert.Single(Banners(StartAsGuest()));
        // Granting the owned product alone leaves IAP_AdsRemoved false, and the flag changes only
        // when the Upgrade page checks purchases.
        CrossInAppBilling.GiveOwnedProductForTest("devsesh_pro");
        Assert.False(phone.OnUi(() => App.ad_controller.IAP_AdsRemoved));

        string screen = Run("menu", "tap Upgrade");
        Assert.Contains("Thank you for your support!", screen);
        Assert.DoesNotContain("Upgrade Now", screen);
        Assert.True(phone.OnUi(() => App.ad_controller.IAP_AdsRemoved));

        screen = Run("menu", "tap Settings", "tap Upload Data");
        // With Pro, Upload Data goes straight to its warning alert and the upgrade popup does not
        // open.
        Assert.Contains("*** Alert: \"Upload Data\" WARNING", screen);
        Assert.DoesNotContain("Popup_UpgradePage", screen);

        // Filling the quota again shows that Pro is not limited: New Project then opens its page
        // with no popup.
        SeedProjects();
        screen = Run("answer No", "menu", "tap Dashboard");
        Assert.Empty(Banners(screen));
        // With ads removed the container is both hidden and emptied, not just left without banner
        // lines.
        Assert.True(phone.OnUi(() => !AdContainer().IsVisible && AdContainer().Children.Count == 0));

        screen = Run("tap New Project");
        Assert.Contains("=== NewProjectPage", screen);
        Assert.DoesNotContain("popup", screen);
    }

    [Fact]
    public async Task ConfirmationPopup_ShowsTitleAndMessage_AndEndsTrueOnYes_FalseOnNo()
    {
        StartAsGuest();
        foreach (var (button, expected) in new[] { ("Yes", true), ("No", false) })
        {
            // The popup task starts on the UI thread and stays pending until a button is tapped,
            // and it ends true for Yes and false for No.
            Task<object> result = phone.OnUi(() => Shell.Current.CurrentPage.ShowPopupAsync(new Popup_ConfirmationPage("Delete All?", "This cannot be undone.")));
            string screen = Run("screen");
            Assert.Contains("--- popup Popup_ConfirmationPage", screen);
            Assert.Contains("\"Delete All?\"", screen);
            Assert.Contains("\"This cannot be undone.\"", screen);

            Assert.DoesNotContain("popup", Run("tap " + button));
            // The task must already be complete once the tap returns, so awaiting it cannot wait
            // on further input.
            Assert.True(result.IsCompleted);
            Assert.Equal(expected, await result);
        }
    }

    // Three projects: the free limit
    void SeedProjects() => phone.OnUi(() =>
    {
        // The loop bound comes from MaxProjectsBeforePro, so the seeded count matches the limit
        // the ad controller holds.
        for (int n = 1; n <= App.ad_controller.MaxProjectsBeforePro; n++)
            App.app_controller.SaveProject(new ProjectModel { Id = Guid.NewGuid().ToString(), Name = "P" + n, StartDate = DateTime.Today });
    });

    /// <summary>
    /// The cast gives null when the current page has no element named AdContainer.
    /// </summary>
    static Grid AdContainer() => (Grid)Shell.Current.CurrentPage.FindByName("AdContainer");

    /// <summary>
    /// Splits the rendered screen into lines and keeps those with the banner marker, so each shown
    /// banner counts once.
    /// </summary>
    static IEnumerable<string> Banners(string screen) => screen.Split('\n').Where(l => l.Contains("[Ad banner:"));
}
