/*
 * Code-behind for a settings screen that links account state, a theme picker, color swatches and
 * data actions to shared controllers reached through static members of App. Each visit runs Init
 * from OnAppearing. Init fills the picker, paints the swatch borders, refreshes the account
 * properties, loads the last sync time and the contact email, and rebuilds the shell flyout
 * header. Button and tap handlers start private async methods without awaiting them. Most of those
 * methods ask for confirmation, call into app_controller, account_controller or ad_controller,
 * then call Init or SetAppColorBackgrounds and replace the flyout header so the page and menu show
 * the new state.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using DevSesh.Views.Flyout;
using Microsoft.Maui.ApplicationModel;

namespace DevSesh.Views;

public partial class SettingsPage : ContentPage
{
    /// <summary>
    /// Each Account_ property reads live from account_controller. The setter ignores the assigned
    /// value and only raises PropertyChanged, so any assignment makes bindings re-read the getter.
    /// </summary>
    public string Account_Email { get { return App.account_controller.Display_Email; } set { OnPropertyChanged(nameof(Account_Email)); } }
    public string Account_LastSync { get { return App.account_controller.Display_LastSync; } set { OnPropertyChanged(nameof(Account_LastSync)); } }
    public bool Account_UserLoggedIn { get { return App.account_controller.UserLoggedIn; } set { OnPropertyChanged(nameof(Account_UserLoggedIn)); } }
    /// <summary>
    /// Derived from Account_UserLoggedIn, so it is always that property's inverse whatever is
    /// assigned to it.
    /// </summary>
    public bool Account_UserLoggedOut { get { return !Account_UserLoggedIn; } set { OnPropertyChanged(nameof(Account_UserLoggedOut)); } }


    /// <summary>
    /// Order matters: Init selects index 0, 1 and 2 for System, Light and Dark.
    /// </summary>
    public string[]? picker_theme_options;

    public SettingsPage()
	{
		InitializeComponent();
        // Binding to the page itself lets the XAML reach the Account_ properties.
        BindingContext = this;
	}

    public async Task Init()
    {
        picker_theme_options = new string[] { "System", "Light", "Dark" };

        Theme_Picker.ItemsSource = picker_theme_options;
        // Set Theme Picker Selected Item
        string theme = App.app_controller.AppTheme;

        // Setting SelectedIndex raises SelectedIndexChanged, which runs ThemePickerChanged. For
        // example, a stored "Dark" selects index 2, and the handler reapplies AppTheme.Dark and
        // saves "Dark" again. A stored value matching none of the cases sets no index here.
        switch (theme)
        {
            case "System":
                Theme_Picker.SelectedIndex = 0;
                break;
            case "Light":
                Theme_Picker.SelectedIndex = 1;
                break;
            case "Dark":
                Theme_Picker.SelectedIndex = 2;
                break;
        }
        SetAppColorBackgrounds();

        // Get Account Data with overloaded properties
        Account_Email = App.account_controller.Display_Email;
        // These two assignments only raise change notifications. Both getters read UserLoggedIn,
        // not LoggedInAsGuest.
        Account_UserLoggedOut = App.account_controller.LoggedInAsGuest;
        Account_UserLoggedIn = !App.account_controller.LoggedInAsGuest;

        // Refresh Last Sync overloaded property
        await App.account_controller.LoadData_LastSync();
        // Assigned after the await so the notification fires once the last sync value has been
        // reloaded.
        Account_LastSync = App.account_controller.Display_LastSync;

        // Get Contact Email
        await App.app_controller.LoadContactEmail();
        // Set directly rather than through a binding, after the contact email has been loaded.
        ContactEmail_Label.Text = App.app_controller.DevSesh_ContactEmail;

        // Update Flyout Header
        Flyout_Header flyout_header = new Flyout_Header();
        // A fresh header instance replaces the old one, so the shell shows a header built after
        // the current state was loaded.
        Shell.Current.FlyoutHeader = flyout_header;
    }

    private async Task ClearDeveloperData()
    {
        // DisplayAlert returns true only for the "Yes" button.
        bool answer = await this.DisplayAlert("Clear Developer Data", "Are you sure you want to clear Developer Data? This action cannot be undone", "Yes", "No");

        if (answer == true)
        {
            // Clear Developer Data from User Preferences
            App.app_controller.ClearDeveloperData();

            // Update Flyout Header
            Flyout_Header flyout_header = new Flyout_Header();
            Shell.Current.FlyoutHeader = flyout_header;

            // Display Toast
            var toast = Toast.Make("Developer Data has successfully been cleared.", CommunityToolkit.Maui.Core.ToastDuration.Long, 14);
            // The third argument of Toast.Make is the text size.
            await toast.Show();
        }
    }

    private async Task ClearProjectData()
    {
        bool answer = await this.DisplayAlert("Delete All Projects", "Are you sure you want to delete all projects? This action cannot be undone", "Yes", "No");

        if (answer == true)
        {
            // Clear Project Data from database
            App.app_controller.DeleteAllProjects();

            // Display Toast
            var toast = Toast.Make("All projects have successfully been deleted.", CommunityToolkit.Maui.Core.ToastDuration.Long, 14);
            await toast.Show();
        }
    }

    private async Task ThemePickerChanged()
    {
        // The selected string is matched against the same three literals used in Init, so the
        // names must match picker_theme_options exactly. Replacing ItemsSource in Init leaves no
        // selection for a moment, and that change is skipped.
        if (Theme_Picker.SelectedIndex < 0) return;
        string? theme = Theme_Picker.Items[Theme_Picker.SelectedIndex];

        // If setting UserAppTheme throws, SaveAppTheme is skipped, and any exception here is
        // discarded rather than leaving the picker event.
        try
        {
            switch (theme)
            {
                case "System":
                    Application.Current.UserAppTheme = AppTheme.Unspecified;
                    break;
                case "Light":
                    Application.Current.UserAppTheme = AppTheme.Light;
                    break;
                case "Dark":
                    Application.Current.UserAppTheme = AppTheme.Dark;
                    break;
            }
            App.app_controller.SaveAppTheme(theme);
        }
        catch
        {

        }
    }

    private void SetAppColorBackgrounds()
    {
        // Reads the current ColorProfile, so it has to run after LoadAppColors or ResetAppColors
        // to show their result.
        Project_Border.BackgroundColor = App.app_controller.ColorProfile.Projects;
        Sessions_Border.BackgroundColor = App.app_controller.ColorProfile.Sessions;
        Tasks_Border.BackgroundColor = App.app_controller.ColorProfile.Tasks;
    }

    private async Task Popup_CreateColorPicker(string section)
    {
        Custom_Controls.Popup_ColorPicker popup_ColorPicker = new Custom_Controls.Popup_ColorPicker(section);
        // Awaited until the popup closes, so colors are reloaded and repainted only after the user
        // is done with the picker.
        await this.ShowPopupAsync(popup_ColorPicker);
        await App.app_controller.LoadAppColors();
        SetAppColorBackgrounds();
    }

    private async Task ResetColorScheme()
    {
        bool answer = await this.DisplayAlert("Reset Color Scheme", "Are you sure you want to reset the current color scheme? This action cannot be undone.", "Yes", "No");

        if (answer == true)
        {
            // The ad controller is told about the action only when the ads-removed purchase is
            // absent; the argument 1 is passed as it stands.
            if(App.ad_controller.IAP_AdsRemoved == false)
			{
                App.ad_controller.AdActionClicked(1);
            }
            App.app_controller.ResetAppColors();
            SetAppColorBackgrounds();

            // Update Database
            Task.Run(() =>
            {
                // The sync runs on a thread-pool thread and is not awaited, so this method returns
                // while the upload may still be running.
                return App.account_controller.SyncData();
            });   
        }     
    }

    private async Task Login()
    {
        Custom_Controls.Popup_LoginPage popup_LoginPage = new Custom_Controls.Popup_LoginPage();
        await this.ShowPopupAsync(popup_LoginPage);

        // Init is not awaited, so the header below is replaced while Init's loads may still be
        // pending, and Init replaces the header again when it finishes.
        this.Init();

        // Update Flyout Header
        Flyout_Header flyout_header = new Flyout_Header();
        Shell.Current.FlyoutHeader = flyout_header;
    }

    private async Task Logout()
    {
        bool answer = await this.DisplayAlert("Logout", "Are you sure you want to logout?", "Yes", "No");

        if (answer == true)
        {
            // Display Loading Page
            Custom_Controls.Popup_LoadingPage popup_loading = new Custom_Controls.Popup_LoadingPage();
            // ShowPopup is not awaited, so the steps below run while the loading popup is visible.
            // It is closed at the end of this branch.
            this.ShowPopup(popup_loading);

            // Firebase: Log out user / Remove EmailId from user preferences
            try
            {
                // A failing sign-out is ignored so the local logout and the guest login still run.
                App.auth_client.SignOut();
            }
            catch { }
            App.account_controller.Logout();

            // Login As Guest
            await App.account_controller.Login_AsGuest();

            this.Init();

            // Update Flyout Page
            Flyout_Header flyout_header = new Flyout_Header();
            Shell.Current.FlyoutHeader = flyout_header;

            // Close Loading Page
            popup_loading.Close(null);
        }
    }

    private async Task SyncData()
    {
        // Display Loading Page
        Custom_Controls.Popup_LoadingPage popup_loading = new Custom_Controls.Popup_LoadingPage();
        this.ShowPopup(popup_loading);

        // Check internet
        var internet = await App.app_controller.IsConnectedToInternet();
        // The alert uses footer as its single dismiss button, and null parts become empty strings.
        if (internet.status == false)
        {
            await this.DisplayAlert(internet.title ?? "", internet.body ?? "", internet.footer ?? "");
            // Every early return closes the loading popup first so it never stays open.
            await popup_loading.CloseAsync();
            return;
        }

        // Restore IAP
        await App.ad_controller.RestoreIAP();

        // Check IAP_AdsRemoved
        if (App.ad_controller.IAP_AdsRemoved == false)
		{
            // Users without the purchase get the upgrade page instead of an upload. The loading
            // popup closes only after that page is dismissed.
            Custom_Controls.Popup_UpgradePage popup_UpgradePage = new Custom_Controls.Popup_UpgradePage();
            await this.ShowPopupAsync(popup_UpgradePage);
            await popup_loading.CloseAsync();
            return;
        }

        // Check IAP_AdsRemoved
        if (App.ad_controller.IAP_AdsRemoved == true)
        {
            // User Confirmation
            bool upload_data = await this.DisplayAlert("Upload Data", "WARNING: Uploading the data from your device will overwrite all data stored on the database. Do you want to proceed?", "Yes", "No");

            // Declining skips the upload and falls through to close the loading popup.
            if(upload_data == true)
			{
                // Upload Data from device to database
                await Task.Run(() =>
                {
                    // Awaited here, so Init and the toast run only after the upload completes.
                    return App.account_controller.SyncData();
                });

                // Update Labels
                Init();

                // Display Toast
                var toast = Toast.Make("Success - Data uploaded to database", CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
                await toast.Show();
            }
        }

        // Close Loading Page
        await popup_loading.CloseAsync();
    }

    private async Task DownloadData()
    {
        // Display Loading Page
        Custom_Controls.Popup_LoadingPage popup_loading = new Custom_Controls.Popup_LoadingPage();
        this.ShowPopup(popup_loading);

        // Check internet
        var internet = await App.app_controller.IsConnectedToInternet();
        if (internet.status == false)
        {
            await this.DisplayAlert(internet.title ?? "", internet.body ?? "", internet.footer ?? "");
            await popup_loading.CloseAsync();
            return;
        }

        // User Confirmation
        bool download_data = await this.DisplayAlert("Download Data", "WARNING: Downloading your data from the database will overwrite all data stored on device. Do you want to proceed?", "Yes", "No");

        // Loading overwrites device data, so the header is rebuilt and Init re-reads everything
        // afterwards.
        if (download_data == true)
        {
            // Firebase: Load Data
            await App.account_controller.LoadData();

            // Update Flyout Header
            Flyout_Header flyout_header = new Flyout_Header();
            Shell.Current.FlyoutHeader = flyout_header;
            Init();

            // Display Toast
            var toast = Toast.Make("Success - Data downloaded from database", CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
            await toast.Show();
        }

        // Close Loading Page
        await popup_loading.CloseAsync();
    }

    private void CopyContactEmail()
    {
        // Copy Contact Email Address to clipboard
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // The clipboard call is marshalled to the main thread. A null contact email copies an
            // empty string.
            await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(App.app_controller.DevSesh_ContactEmail ?? "");
        });
    }

    private async Task DeleteAccount()
    {
        Custom_Controls.Popup_DeleteAccountPage popup_DeleteAccountPage = new Custom_Controls.Popup_DeleteAccountPage();
        // Nothing on this page is refreshed after this popup closes.
        await this.ShowPopupAsync(popup_DeleteAccountPage);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance. It is not awaited, so the page can show before the loads
        // inside Init finish.
        Init();
    }

    protected override bool OnBackButtonPressed()
    {
        // Toggles the flyout. Returning true consumes the back press, so the page is not popped.
        Shell.Current.FlyoutIsPresented = !Shell.Current.FlyoutIsPresented;

        return true;
    }

    /// <summary>
    /// Each handler starts its async method and returns at once; the work continues on the UI
    /// context.
    /// </summary>
    private void ClearDeveloperData_Button_Clicked(object sender, EventArgs e)
    {
        this.ClearDeveloperData();
    }

    private void ClearProjectData_Button_Clicked(object sender, EventArgs e)
    {
        this.ClearProjectData();
    }

    private void Theme_Picker_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.ThemePickerChanged();
    }

    private void Project_TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // The section name tells the popup which color to edit and must match the names used for
        // the three swatches.
        this.Popup_CreateColorPicker("Projects");
    }

    private void Session_TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        this.Popup_CreateColorPicker("Sessions");
    }

    private void Task_TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        this.Popup_CreateColorPicker("Tasks");
    }

    private void ResetColorTheme_Button_Clicked(object sender, EventArgs e)
    {
        this.ResetColorScheme();
    }

    private void Login_Button_Clicked(object sender, EventArgs e)
    {
        this.Login();
    }

    private void Logout_Button_Clicked(object sender, EventArgs e)
    {
        this.Logout();
    }

    private void SyncData_Button_Clicked(object sender, EventArgs e)
    {
        this.SyncData();
    }

    private void DownloadData_Button_Clicked(object sender, EventArgs e)
    {
        this.DownloadData();
    }

    private void ContactEmail_Tapped(object sender, TappedEventArgs e)
    {
        this.CopyContactEmail();
    }

    private void DeleteAccount_Button_Clicked(object sender, EventArgs e)
    {
        this.DeleteAccount();
    }
}
