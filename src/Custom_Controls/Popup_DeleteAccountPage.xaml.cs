/*
 * A confirmation popup deletes the signed-in account once its entry validates, keeping a loading
 * popup open while the account controller deletes the account and logs out, then refreshing the
 * settings page and reporting the outcome by toast.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using DevSesh.Views;

namespace DevSesh.Custom_Controls;

public partial class Popup_DeleteAccountPage : Popup
{
	public Popup_DeleteAccountPage()
	{
		InitializeComponent();
		BindingContext = this;
	}

	public async Task DeleteAccount()
	{
		if (Delete_Entry.IsValid)
		{
            Popup_LoadingPage popup_loading = new Popup_LoadingPage();

			try
			{
                Application.Current.MainPage.ShowPopup(popup_loading);

                await App.account_controller.DeleteAccount();
                App.account_controller.Logout();

				// Runs after Logout, so the page's Init sees no account signed in.
				await(Shell.Current.CurrentPage as SettingsPage).Init();

				await popup_loading.CloseAsync();

				await CloseAsync();

                await Toast.Make("Successfully deleted account", CommunityToolkit.Maui.Core.ToastDuration.Short, 14).Show();
            }
            catch(Exception err)
			{
                // On failure only the loading popup closes; this popup stays open for another
                // attempt.
                await popup_loading.CloseAsync();
                await Toast.Make($"Something went wrong. {err.InnerException}", CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show();
            }

		}
		else
		{
			Delete_Entry.DisplayValidation();
		}
	}

    private void DeleteAccount_Button_Clicked(object sender, EventArgs e)
    {
        // The returned task is not awaited, so failures inside the try are reported by
        // DeleteAccount's own toast.
        DeleteAccount();
    }
}
