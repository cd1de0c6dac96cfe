using System;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics;

namespace DevSesh.Views;

public partial class UpgradePage : ContentPage
{
    public bool ProMode { get; set; } = false;
    public bool NoProMode { get; set; }

    public UpgradePage()
	{
		InitializeComponent();
        // The XAML bindings to ProMode and NoProMode resolve against the page itself.
        this.BindingContext = this;
    }

    #region METHOD

    private async void UpgradeNow()
    {
        //Disable the upgrade now button so the user can't double click it.
        Upgrade_Button.IsEnabled = false;

        //Show the loading page so the user knows something is happening.
        Custom_Controls.Popup_LoadingPage popup_loading = new Custom_Controls.Popup_LoadingPage();
        Application.Current.MainPage.ShowPopup(popup_loading);

        //Check to see if the user has an internet connection.
        (bool hasInternet, string title, string message, string button) = await App.app_controller.IsConnectedToInternet();
        // No purchase is attempted without a connection.
        if (hasInternet == false)
        {
            //If not connected to the internet then let the user know that and close the loading page.
            //They will need to try again if they want to purchase Dev Sesh Pro.
            await Application.Current.MainPage.DisplayAlert(title ?? "", message ?? "", button ?? "");
            Upgrade_Button.IsEnabled = true;
            popup_loading.Close();
        }
        else
        {
            //Lets get the purchase process going.
            (bool proUpgrade_Successful, string error_message) = await App.ad_controller.PurchaseItem(App.ad_controller.ProUpgrade_ProductId);

            //What is the results for the Pro purchase?
            if (proUpgrade_Successful == false)
            {
                //If this didn't go well then let the user know there was an issue.
                if(string.IsNullOrEmpty(error_message) == false)
                {
                    // A failure with an empty message closes quietly with no alert.
                    await Application.Current.MainPage.DisplayAlert("Error", error_message ?? "", "Close");
                }
            }
            else if (proUpgrade_Successful == true)
            {
                //If everything was successful then update the display with the changes to the account.
                CheckIAP();
                await Application.Current.MainPage.DisplayAlert("Success", error_message ?? "", "Close");
            }

            // The button is re-enabled on every outcome so the user can try again.
            Upgrade_Button.IsEnabled = true;
            popup_loading.Close();
        }
    }

    private void MaybeLater()
    {
    }

    private async Task CheckIAP()
    {
        await App.ad_controller.RestoreIAP();
        // Pro status is read from the ads-removed flag once purchases have been restored.
        ProMode = App.ad_controller.IAP_AdsRemoved;
        // Both sections sit in the same grid row, so NoProMode is kept as the inverse to show
        // exactly one of them.
        NoProMode = !ProMode;
        // The properties raise no change notification of their own, so these calls are what make
        // the button and thank-you sections switch.
        OnPropertyChanged("ProMode");
        OnPropertyChanged("NoProMode");
    }

    #endregion

    #region EVENT

    //Upgrade button was clicked.
    private void UpgradeNow_Button_Clicked(object sender, EventArgs e)
    {
        UpgradeNow();
    }

    //Maybe later button was clicked.
    private void MaybeLater_Button_Clicked(object sender, EventArgs e)
    {
        MaybeLater();
    }

    //Check the purchase state.
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so the purchase state is refreshed each time the page is
        // shown.
        CheckIAP();
    }

    //Hitting the phone's backbutton executes this.
    protected override bool OnBackButtonPressed()
    {
        Shell.Current.FlyoutIsPresented = !Shell.Current.FlyoutIsPresented;
        // Returning true consumes the back press, so the page stays and the flyout toggles
        // instead.
        return true;
    }

    #endregion
}
