/*
 * Hosts three views in one popup: sign-in, sign-up and forgot-password. It switches between them
 * by flipping bool properties and raising OnPropertyChanged by hand, with the popup as its own
 * BindingContext. Login checks connectivity and input, then signs in, loads data and saves or
 * clears remembered credentials in SecureStorage before closing with true. ContinueAsGuest closes
 * with false, and Init reads the same storage keys back to prefill the sign-in fields.
 * CreateAccount and SendForgotPasswordLink share the connectivity check, the ClearErrors/Validate
 * error display and the loading-popup pattern.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Firebase.Auth;

namespace DevSesh.Custom_Controls;

public partial class Popup_LoginPage : Popup
{
    /// <summary>
    /// These are plain auto-properties with no change notification of their own, so every method
    /// that changes a view flag calls OnPropertyChanged afterwards. The popup starts in the sign-in
    /// view.
    /// </summary>
    public bool IsLogin { get; set; } = true;
    public bool IsSignup { get; set; }

    /// <summary>
    /// IsNotForgotPassword is kept as the negation of IsForgotPassword wherever either one is set.
    /// </summary>
    public bool IsForgotPassword { get; set; }
    public bool IsNotForgotPassword { get; set; } = true;

    /// <summary>
    /// The getter builds a new Command on each read, and each one runs Login.
    /// </summary>
    public System.Windows.Input.ICommand Command_Login { get { return new Command(() => Login()); } }

    public Popup_LoginPage()
	{
		InitializeComponent();
		// Binding to itself lets the view flags and Command_Login resolve against this popup.
		BindingContext = this;

		// Converts pixel width to device-independent units and leaves a 40-unit margin: 1080 px at
		// density 2.75 gives about 392.7 - 40 = 352.7.
		Layout_Grid.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density - 40;
		// Init is not awaited, so the constructor returns before storage is read and the entries
		// fill in later.
		Init();
    }

    private async Task Init()
    {
        string? remember_me = await SecureStorage.GetAsync("remember_me");
		
		// Only "user" triggers the prefill; ContinueAsGuest stores "guest", which leaves the
		// fields empty.
		if (remember_me == "user")
		{
		    string? email = await SecureStorage.GetAsync("user_email");
			string? password = await SecureStorage.GetAsync("user_password");

			Signin_Email_Entry.Text = email;
			Signin_Password_Entry.Text = password;
			RememberMe_CheckBox.IsChecked = true;
        }
    }

    /// <summary>
    /// From sign-in it goes to sign-up; from any other state, including forgot-password where both
    /// flags are false, it goes to sign-in.
    /// </summary>
    private void SwitchView()
	{
		ClearErrors();

        if (IsLogin == true)
		{
			IsLogin = false;
            IsSignup = true;
        }
        else
        {
			IsLogin = true;
            IsSignup = false;
        }

        OnPropertyChanged(nameof(IsLogin));
        OnPropertyChanged(nameof(IsSignup));
    }

    private async void Login()
	{
		#region (*) Show loading popup
		// Every early return below closes the loading popup shown here first.
		bool successful_login = false;
		Popup_LoadingPage popup_loading = new Popup_LoadingPage();
		Application.Current.MainPage.ShowPopup(popup_loading);
		#endregion

        #region Check Internet
        (bool is_connected, string title, string message, string btn_text) = await App.app_controller.IsConnectedToInternet();
        if (is_connected == false)
        {
            await Application.Current.MainPage.DisplayAlert(title ?? "", message ?? "", btn_text ?? "");
            popup_loading.Close();
            return;
        }
        #endregion

        if (Validate() == false)
        {
			popup_loading.Close();
			return;
		}

		string email = Signin_Email_Entry.Text.Trim();
		string password = Signin_Password_Entry.Text.Trim();
        try
        {
            #region (#) Firebase Authentication with Email/Password and Loading Data
            // These run in order, and a throw from any of them skips the remember-me step, leaving
            // successful_login false.
            await App.account_controller.Login_AsUser(email, password);
            await App.account_controller.LoadData_LastSync();
            await App.account_controller.LoadData();
            #endregion

            #region (&) Remember Me (Save user email and password to internal storage)

			// Unchecking removes all three keys, which also clears a stored "guest" marker.
			if (RememberMe_CheckBox.IsChecked == true)
			{
                await SecureStorage.SetAsync("remember_me", "user");
                await SecureStorage.SetAsync("user_email", email);
                await SecureStorage.SetAsync("user_password", password);
            }
			else
			{
                SecureStorage.Remove("remember_me");
                SecureStorage.Remove("user_email");
                SecureStorage.Remove("user_password");
            }
            #endregion

			successful_login = true;
        }
        catch (FirebaseAuthHttpException)
        {
            // This shows for a FirebaseAuthHttpException from any of the three account calls, not
            // only Login_AsUser.
            Error_Label.Text = "Incorrect Email/Password";
        }
        catch (Exception)
        {
			// Here to assure Crashing Prone Connection doesn't cause failure here
			Error_Label.Text = "Something went wrong";
        }

		// The loading popup is closed on both success and failure, and before this popup closes.
		await popup_loading.CloseAsync();
		if (successful_login == true)
		{
            await this.CloseAsync(true); // Close Popup (True = Logged in User | False = Logged in As Guest)
        }

    }

    private async void ContinueAsGuest()
    {
        #region (*) Show loading popup
        Popup_LoadingPage popup_loading = new Popup_LoadingPage();
        Application.Current.MainPage.ShowPopup(popup_loading);
        #endregion

        await App.account_controller.Login_AsGuest();
        // Only the marker is overwritten; any saved email and password keys stay in storage but
        // are no longer used by Init.
        await SecureStorage.SetAsync("remember_me", "guest");

        await popup_loading.CloseAsync();
        await this.CloseAsync(false); // Close Popup (True = Logged in User | False = Logged in As Guest)
    }

    /// <summary>
    /// Unlike Login, the connectivity check and validation happen before the loading popup appears,
    /// so those early returns have nothing to close.
    /// </summary>
    private async void CreateAccount()
    {
        #region Check Internet
        (bool is_connected, string title, string message, string btn_text) = await App.app_controller.IsConnectedToInternet();
        if (is_connected == false)
        {
            await Application.Current.MainPage.DisplayAlert(title ?? "", message ?? "", btn_text ?? "");
            return;
        }
        #endregion

        if (Validate() == false)
        {
            return;
        }

        #region (*) Show loading popup
        Popup_LoadingPage popup_loading = new Popup_LoadingPage();
        Application.Current.MainPage.ShowPopup(popup_loading);
        #endregion

        try
        {
            #region (#) Firebase Authentication with Email/Password
            string email = Signin_Email_Entry.Text.Trim();
            string password = Signin_Password_Entry.Text.Trim();

            await App.account_controller.CreateAccount(email, password);
			// The new credentials are stored on account_controller; nothing in this popup reads
			// them back.
			App.account_controller.Email = email;
			App.account_controller.Password = password;
            #endregion

            #region Successful - Switch to Login
            // SwitchView moves from sign-up to sign-in and runs ClearErrors, while the entries
            // keep their text so the user can log in straight away.
            SwitchView();
			await Toast.Make("Successfully created account", ToastDuration.Short, 14).Show();
		}
		catch (FirebaseAuthHttpException)
        {
            Error_Label.Text = "Email already exists";
        }
		catch (Exception)
        {
            // Here to assure Crashing Prone Connection doesn't cause failure here
            Error_Label.Text = "Something went wrong";
        }
        #endregion

        await popup_loading.CloseAsync();
    }

    /// <summary>
    /// Every check runs instead of stopping at the first failure, so each invalid field shows its
    /// message at once. Confirm-password is checked only in the sign-up view.
    /// </summary>
    private bool Validate()
    {
		bool valid = true;
		ClearErrors();

		if (Signin_Email_Entry.IsValid == false)
		{
			Signin_Email_Entry.DisplayValidation();
			valid = false;
        }

		if (Signin_Password_Entry.IsValid == false)
		{
			Signin_Password_Entry.DisplayValidation();
			valid = false;
        }

		if (IsSignup == true)
		{
			if (Signin_ConfirmPassword_Entry.IsValid == false)
			{
				Signin_ConfirmPassword_Entry.DisplayValidation();
				valid = false;
            }
		}

		return valid;
    }

	/// <summary>
	/// Resets all four field error displays and the general Error_Label; called by Validate,
	/// SwitchView and SendForgotPasswordLink.
	/// </summary>
	private void ClearErrors()
	{
		Signin_Email_Error_Label.Text = string.Empty;
		Signin_Email_Error_Border.IsVisible = false;

		Signin_Password_Error_Label.Text = string.Empty;
		Signin_Password_Error_Border.IsVisible = false;

        Signin_ConfirmPassword_Error_Label.Text = string.Empty;
        Signin_ConfirmPassword_Error_Border.IsVisible = false;

		ForgotPassword_Email_Error_Label.Text = string.Empty;
		ForgotPassword_Email_Error_Border.IsVisible = false;

        Error_Label.Text = string.Empty;
    }

	private void ForgotPassword()
	{
		IsForgotPassword = true;
		// Both sign-in and sign-up flags are cleared, so only the forgot-password view's flags are
		// set.
		IsNotForgotPassword = !IsForgotPassword;
		IsLogin = false;
		IsSignup = false;

		OnPropertyChanged(nameof(IsForgotPassword));
		OnPropertyChanged(nameof(IsNotForgotPassword));
		OnPropertyChanged(nameof(IsLogin));
		OnPropertyChanged(nameof(IsSignup));

		// Copies whatever was typed for sign-in so the user need not retype it.
		ForgotPassword_Email_Entry.Text = Signin_Email_Entry.Text;
    }

	/// <summary>
	/// Returns a Task, but its click handler does not await it.
	/// </summary>
	private async Task SendForgotPasswordLink()
	{
        #region Check Internet
        (bool is_connected, string title, string message, string btn_text) = await App.app_controller.IsConnectedToInternet();
        if (is_connected == false)
        {
            await Application.Current.MainPage.DisplayAlert(title ?? "", message ?? "", btn_text ?? "");
            return;
        }
        #endregion

        ClearErrors();

        bool valid = true;
        if (ForgotPassword_Email_Entry.IsValid == false)
        {
            ForgotPassword_Email_Entry.DisplayValidation();
            valid = false;
        }

        if (valid == false)
        {
            return;
        }

        #region (*) Show loading popup
        Popup_LoadingPage popup_loading = new Popup_LoadingPage();
        Application.Current.MainPage.ShowPopup(popup_loading);
        #endregion

        try
        {
            // On success the entry is cleared and its validation reset. Any exception lands in the
            // bare catch, and its message appears under the email field.
            await App.auth_client.ResetEmailPasswordAsync(ForgotPassword_Email_Entry.Text.Trim());
            await Toast.Make("Success - Password Reset link sent to " + ForgotPassword_Email_Entry.Text.Trim().ToLower(), ToastDuration.Short, 14).Show();
            ForgotPassword_Email_Entry.Text = string.Empty;
            ForgotPassword_Email_Entry.ResetValidation();
        }
        catch
        {
            ForgotPassword_Email_Error_Border.IsVisible = true;
            ForgotPassword_Email_Error_Label.Text = "Something went wrong, please try again.";
		}

		// The close is not awaited, unlike the CloseAsync calls in CreateAccount and Login.
		popup_loading.Close();
	}

    private void ForgotPasswordPage_BackToLogin()
	{
        // IsSignup is left unchanged; ForgotPassword already set it to false.
        IsLogin = true;
        IsForgotPassword = false;
        IsNotForgotPassword = !IsForgotPassword;

        OnPropertyChanged(nameof(IsLogin));
        OnPropertyChanged(nameof(IsForgotPassword));
        OnPropertyChanged(nameof(IsNotForgotPassword));
    }



    #region Events
    /// <summary>
    /// Each handler only forwards to its method, leaving the logic callable without UI event
    /// arguments.
    /// </summary>
    private void SwitchView_Button_Clicked(object sender, EventArgs e)
    {
        SwitchView();
    }

    private void Login_Button_Clicked(object sender, EventArgs e)
    {
        Login();
    }

    private void ContinueAsGuest_Button_Clicked(object sender, EventArgs e)
    {
        ContinueAsGuest();
    }

    private void CreateAccount_Button_Clicked(object sender, EventArgs e)
    {
        CreateAccount();
    }

    private void ForgotPassword_Tapped(object sender, TappedEventArgs e)
    {
        ForgotPassword();
    }

    private void SendPasswordResetLink_Button_Clicked(object sender, EventArgs e)
    {
        // The returned Task is discarded, so the handler returns before the reset request
        // finishes.
        SendForgotPasswordLink();
    }

    private void ForgotPasswordPage_BackToLogin_Button_Clicked(object sender, EventArgs e)
    {
        ForgotPasswordPage_BackToLogin();
    }

    #endregion
}
