/*
 * Offers the pro upgrade in a popup: the upgrade button disables itself, shows a loading popup,
 * checks connectivity, then runs the in-app purchase and reports the outcome in alerts. On success
 * it asks the shown dashboard to update its ads and closes both popups, while the other button
 * only closes this popup.
 */
using CommunityToolkit.Maui.Views;
using DevSesh.Views;

namespace DevSesh.Custom_Controls;

public partial class Popup_UpgradePage : Popup
{
    public Popup_UpgradePage()
    {
        InitializeComponent();
    }
    private async void UpgradeNow()
    {
        // Kept disabled during the attempt so repeated taps cannot start a second purchase, and
        // re-enabled on each exit path.
        Upgrade_Button.IsEnabled = false;

        Popup_LoadingPage popup_loading = new();
        Application.Current.MainPage.ShowPopup(popup_loading);

        //Check for Internet Connection
        (bool connected, string? title, string? message, string? button) = await App.app_controller.IsConnectedToInternet();
        // The alert text comes from the controller, with empty strings in place of nulls.
        if (connected == false)
        {
            await Application.Current.MainPage.DisplayAlert(title ?? "", message ?? "", button ?? "");
            Upgrade_Button.IsEnabled = true;
            await popup_loading.CloseAsync();
            return;
        }

        (bool purchaseSuccessful, string? resultMessage) = await App.ad_controller.PurchaseItem(App.ad_controller.ProUpgrade_ProductId);
        if (purchaseSuccessful == false)
        {
            // A failed purchase with no message shows no alert and still falls through to
            // re-enable the button.
            if(!string.IsNullOrEmpty(resultMessage))
            {
                await Application.Current.MainPage.DisplayAlert("Error", resultMessage ?? "", "Close");
            }            
        }
        else if(purchaseSuccessful == true)
        {
            try
            {
                // Only a dashboard page gets its ads updated; any other page gives null and is
                // skipped.
                DashboardPage? dashboardPage = Shell.Current.CurrentPage as DashboardPage;
                dashboardPage?.HandleAds();
            }
            catch 
            {                
            }            
            await Application.Current.MainPage.DisplayAlert("Success", resultMessage ?? "", "Close");
            await popup_loading.CloseAsync();
            await this.CloseAsync();
        }

        Upgrade_Button.IsEnabled = true;
        await popup_loading.CloseAsync();
    }
    private async void MaybeLater()
    {
        await this.CloseAsync();
    }
    private void UpgradeNow_Button_Clicked(object sender, EventArgs e)
    {
        UpgradeNow();
    }
    private void MaybeLater_Button_Clicked(object sender, EventArgs e)
    {
        MaybeLater();
    }
}
