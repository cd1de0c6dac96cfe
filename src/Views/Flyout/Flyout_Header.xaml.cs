/*
 * Flyout header that binds to itself and shows the current developer and the account's display
 * email, both read once at construction. Tapping the profile closes the flyout and navigates to
 * the developer edit page.
 */
namespace DevSesh.Views.Flyout;

#region Using
using DataLibrary.Models;
#endregion

public partial class Flyout_Header : ContentView
{
    private bool is_busy = false;

    public DeveloperModel Developer { get; set; }
    public string WorkingAccount { get; set; }

    public Flyout_Header()
    {
        InitializeComponent();
        BindingContext = this;

        Developer = App.app_controller.Developer;
        OnPropertyChanged(nameof(Developer));

        WorkingAccount = App.account_controller.Display_Email;
        OnPropertyChanged(nameof(WorkingAccount));
    }

    #region Methods

    private async void UpdateDeveloperProfile()
    {
        // is_busy drops repeated taps while navigation is in progress and is reset once GoToAsync
        // completes.
        if (is_busy)
            return;

        is_busy = true;

        Shell.Current.FlyoutIsPresented = false;
        await Shell.Current.GoToAsync(nameof(Views.EditDeveloperPage));

        is_busy = false;
    }

    #endregion

    #region Events

    private void UpdateDeveloperProfile_Tapped(object sender, TappedEventArgs e)
    {
        UpdateDeveloperProfile();
    }
    #endregion
}
