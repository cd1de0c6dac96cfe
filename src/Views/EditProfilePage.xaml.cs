/*
 * Lets the user edit the current developer's name, start date and profile picture. Init copies the
 * values from App.app_controller into the controls, and edits stay in the controls until
 * SaveAndClose passes validation and writes them back. A picked photo is read fully and held as
 * base64 text on the image control. Leaving by the toolbar button or the hardware back button
 * compares the controls with the stored model and asks before discarding any difference.
 */
using DataLibrary.Models;
using DevSesh.Custom_Controls;
using CommunityToolkit.Maui.Core;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;

namespace DevSesh.Views;

public partial class EditDeveloperPage : ContentPage
{
    /// <summary>
    /// Set from App.app_controller.Developer in Init. SaveAndClose writes the control values into
    /// it and assigns it back to the controller.
    /// </summary>
    public DeveloperModel Developer { get; set; }
    private int max_developer_name_length = 30;

    public EditDeveloperPage()
    {
        InitializeComponent();
        // Bindings in the page's markup resolve against this page's own properties, such as
        // Developer.
        BindingContext = this;
        Init();
    }

    private void Init()
    {
        Developer = App.app_controller.Developer;

        DeveloperName_Entry.Text = Developer.Name;
        StartDate_Picker.Date = Developer.StartDate;
        ProfilePic_Image.Base64Source = Developer.ProfilePicture;

        DeveloperName_Entry.MaxLength = max_developer_name_length;

        // Stops a start date later than the moment the page was built from being chosen.
        StartDate_Picker.MaximumDate = DateTime.Now;
    }

    private async void UploadDeveloperProfilePicture()
    {
        Popup_LoadingPage loading_screen = new Popup_LoadingPage();
        this.ShowPopup(loading_screen);

        // When capture is unsupported, no picker opens and the loading popup just closes.
        if (MediaPicker.Default.IsCaptureSupported)
        {
            FileResult photo = null;
            try
            {
                photo = await MediaPicker.Default.PickPhotoAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "An error occurred: " + ex.Message, "Okay");
            }

            // This stays empty when the pick is cancelled or reading fails, so the check below
            // leaves the current picture untouched.
            string photo_base64 = string.Empty;

            if (photo != null)
            {
                try
                {
                    using (var stream = await photo.OpenReadAsync())
                    {
                        using (var ms = new MemoryStream())
                        {
                            await stream.CopyToAsync(ms);

                            // The whole file is encoded without resizing, so the text is about 4/3
                            // of the file size: every 3 bytes become 4 characters.
                            byte[] original_photo_bytes = ms.ToArray();

                            photo_base64 = System.Convert.ToBase64String(original_photo_bytes);
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", "An error occurred: " + ex.Message, "Okay");
                }
            }

            if (!string.IsNullOrEmpty(photo_base64))
            {
                ProfilePic_Image.Base64Source = photo_base64;
                OnPropertyChanged(nameof(ProfilePic_Image.Base64Source));
            }
        }

        await loading_screen.CloseAsync();
    }

    private async void BackButtonPressed()
    {
        bool values_changed = false;

        if (DeveloperName_Entry.Text != Developer.Name)
        {
            values_changed = true;
        }

        // Only the date part of the stored value is compared, so a stored time of day alone never
        // counts as a change.
        if (StartDate_Picker.Date != Developer.StartDate.Date)
        {
            values_changed = true;
        }

        if (ProfilePic_Image.Base64Source != Developer.ProfilePicture)
        {
            values_changed = true;
        }

        if (values_changed)
        {
            var answer = await DisplayAlert("Unsaved Changes", "You have unsaved changes that will be lost. Are you sure you want to go back?", "Yes", "No");

            if (answer)
            {
                await Shell.Current.GoToAsync("..");
            }
        }
        else if (!values_changed)
        {
            await Shell.Current.GoToAsync("..");
        }
    }

    private bool Validate()
    {
        bool is_valid = true;

        if (!DeveloperName_Entry.IsValid)
        {
            is_valid = false;
            DeveloperName_Entry.DisplayValidation();
        }

        return is_valid;
    }

    private async void SaveAndClose()
    {
        if (!Validate())
        {
            return;
        }

        Popup_LoadingPage loading_screen = new Popup_LoadingPage();
        this.ShowPopup(loading_screen);

        Developer.ProfilePicture = ProfilePic_Image.Base64Source;
        Developer.Name = DeveloperName_Entry.Text;
        Developer.StartDate = StartDate_Picker.Date.Value;

        App.app_controller.Developer = Developer;
        // An empty string is passed when no account is logged in.
        App.app_controller.UpdateDeveloper((App.account_controller.UserLoggedIn) ? App.account_controller.Email : "");

        // The sync is started in the background and not awaited, so saving and navigation do not
        // wait for it.
        _ = Task.Run(()=> {
            return App.account_controller.SyncData();
        });

        Shell.Current.FlyoutHeader = new Flyout.Flyout_Header();
        Shell.Current.GoToAsync("..");

        await loading_screen.CloseAsync();
    }

    private void UploadProfilePicture_Tapped(object sender, TappedEventArgs e)
    {
        UploadDeveloperProfilePicture();
    }

    private void SaveAndClose_Button_Clicked(object sender, EventArgs e)
    {
        SaveAndClose();
    }

    private void BackButton_Clicked(object sender, EventArgs e)
    {
        BackButtonPressed();
    }

    protected override bool OnBackButtonPressed()
    {
        BackButtonPressed();
        // Returning true cancels the default back navigation. BackButtonPressed then navigates
        // itself, after asking first if there are unsaved changes.
        return true;
    }
}
