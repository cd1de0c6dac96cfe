using DevSesh.Custom_Controls;
using CommunityToolkit.Maui.Views;

namespace DevSesh.Views;

public partial class LoginPage : ContentPage
{
	public LoginPage()
	{
		InitializeComponent();
		BindingContext = this;
        // Init is started without being awaited, so the constructor returns and the spinner page
        // shows while the remembered sign-in is restored.
        Init();
	}

    private async Task Init()
    {
        // Any value other than "user" or "guest", including a missing entry, falls through to the
        // sign-in popup.
        string remember = await SecureStorage.Default.GetAsync("remember_me");
        if(remember == "user")
        {
            var connection = await App.app_controller.IsConnectedToInternet();


            //check if connected to the internet
            if (connection.Item1 == false)
            {
                //show the message that there is no internet connection
                await DisplayAlert(connection.Item2 ?? "", connection.Item3 ?? "", connection.Item4 ?? "");
                Popup_LoginPage popup = new Popup_LoginPage();
                await this.ShowPopupAsync(popup);
                await Shell.Current.GoToAsync("//DashboardPage", true);
                
                // Returning here skips the stored-credential login and the final navigation, which
                // has already happened.
                return; 
            }

            //log in as a registered user
            string email = await SecureStorage.Default.GetAsync("user_email");
            string password = await SecureStorage.Default.GetAsync("user_password");
            try
            {
                await App.account_controller.Login_AsUser(email, password); //login as a registered user

                // Runs only when the login above did not throw.
                App.account_controller.LoadData_LastSync(); //load lastsync
            }
            catch
            {
                //go to popup
                Popup_LoginPage popup = new Popup_LoginPage();
                await this.ShowPopupAsync(popup);
            }
        }
        else if(remember == "guest")
        {
            //log in as guest
            await App.account_controller.Login_AsGuest();
        }
        else //show popup
        {
            Popup_LoginPage popup = new Popup_LoginPage();
            await this.ShowPopupAsync(popup);
        }

        // Every branch that reaches here opens the dashboard, even after a failed login popup.
        await Shell.Current.GoToAsync("//DashboardPage", true);
    }
}
