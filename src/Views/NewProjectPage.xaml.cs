/*
 * Code-behind for a page that creates a new project or edits and deletes an existing one, with the
 * mode chosen by query attributes passed during Shell navigation. ApplyQueryAttributes sets the
 * NewProject/EditProject flags (and, for editing, Project), then calls Init to fill the form
 * controls, so Init depends on those flags being set first. Back navigation compares the controls
 * against their starting values (the defaults for a new project, the saved Project when editing)
 * and asks before discarding changes. Create, update and delete each show a loading popup, persist
 * through App.app_controller, start a background sync, navigate back and may trigger an ad action.
 */
using CommunityToolkit.Maui.Views;
using DevSesh.Custom_Controls;
using DataLibrary.Models;
using Microsoft.Maui.Media;

namespace DevSesh.Views;

public partial class NewProjectPage : ContentPage, IQueryAttributable
{
    /// <summary>
    /// Both flags are false until ApplyQueryAttributes runs, and then exactly one is true; while
    /// both are false Init changes nothing.
    /// </summary>
    public bool NewProject { get; set; } = false;
    public bool EditProject { get; set; } = false;

    /// <summary>
    /// Character limits, applied to the name and description entries' MaxLength in both modes.
    /// </summary>
    int max_project_name_length = 40;
    int max_project_description_length = 200;

    public ProjectModel Project { get; set; } = new ProjectModel();

    public NewProjectPage()
    {
        InitializeComponent();
        // The page is its own binding source, so the property change notifications raised for its
        // public properties reach its bindings.
        BindingContext = this;
    }

    /// <summary>
    /// Sets each control's starting value, which BackButtonPressed later treats as the unchanged
    /// state: "0.00" and today's date for a new project, or the saved fields when editing.
    /// </summary>
    void Init()
    {
        if (NewProject)
        {
            PageTitle_Label.Text = "New Project";

            ProjectName_Entry.MaxLength = max_project_name_length;
            ProjectDescription_Entry.MaxLength = max_project_description_length;
            ProjectHourlyRate_Entry.Text = "0.00";
            StartDate_Picker.SetColumnSpan(StartDate_Picker, 2);

            StartDate_Picker.Date = DateTime.Now;
        }

        if (EditProject)
        {
            PageTitle_Label.Text = "Edit Project";

            ProjectLogo_Image.Base64Source = Project.Logo;
            ProjectName_Entry.Text = Project.Name;
            ProjectDescription_Entry.Text = Project.Description;
            ProjectHourlyRate_Entry.Text = Project.HourlyRate == 0.0M ? "0.00" : Project.HourlyRate.ToString();
            StartDate_Picker.Date = Project.StartDate;

            ProjectName_Entry.MaxLength = max_project_name_length;
            ProjectDescription_Entry.MaxLength = max_project_description_length;

            // The end date is only assigned when one is saved, so the picker keeps its own default
            // for projects without one.
            if (Project.EndDate is not null)
            {
                EndDate_Picker.Date = Project.EndDate;
            }
        }
    }

    /// <summary>
    /// Declared async void, so callers fire it and do not wait for the dialog or navigation.
    /// </summary>
    async void BackButtonPressed()
    {
        bool unsaved_changes = false;

        if (NewProject)
        {
            if (!string.IsNullOrEmpty(ProjectName_Entry.Text)) { unsaved_changes = true; }
            if (!string.IsNullOrEmpty(ProjectDescription_Entry.Text)) { unsaved_changes = true; }
            if (!string.IsNullOrEmpty(ProjectLogo_Image.Base64Source)) { unsaved_changes = true; }
            // Clearing the rate entry (empty or null text) also counts as a change, because it no
            // longer equals "0.00".
            if (ProjectHourlyRate_Entry.Text != "0.00") { unsaved_changes = true; }
            // Dates are compared as "M/dd/yyyy" strings, so only the calendar day matters. For
            // example, 9:00 and 15:30 on the same day are equal.
            if (StartDate_Picker.Date.Value.ToString("M/dd/yyyy") != DateTime.Now.ToString("M/dd/yyyy")) { unsaved_changes = true; }
        }

        if (EditProject)
        {
            string saved_hourly_rate = Project.HourlyRate == 0.0M ? "0.00" : Project.HourlyRate.ToString();

            if (ProjectName_Entry.Text != Project.Name) { unsaved_changes = true; }
            if (ProjectDescription_Entry.Text != Project.Description) { unsaved_changes = true; }
            if (ProjectLogo_Image.Base64Source != Project.Logo) { unsaved_changes = true; }
            if (ProjectHourlyRate_Entry.Text != saved_hourly_rate) { unsaved_changes = true; }
            if (StartDate_Picker.Date.Value.ToString("M/dd/yyyy") != Project.StartDate.ToString("M/dd/yyyy")) { unsaved_changes = true; }
            if (EndDate_Picker.Date != Project.EndDate) { unsaved_changes = true; }
        }

        // The user is asked to confirm only when something changed; answering "No" leaves them on
        // the page.
        if (unsaved_changes)
        {
            if (await DisplayAlert("Unsaved Changes", "You have unsaved changes that will be lost. Are you sure you want to go back?", "Yes", "No"))
            {
                await Shell.Current.GoToAsync(@"..", true);
            }
        }
        else if (!unsaved_changes)
        {
            await Shell.Current.GoToAsync(@"..", true);
        }
    }

    /// <summary>
    /// The loading popup stays open until the final line, which also runs after the picker or file
    /// read fails, because both catch blocks only show an alert. A photo is picked only when
    /// IsCaptureSupported is true; otherwise the popup simply opens and closes.
    /// </summary>
    async void UploadProjectImage()
    {
        Popup_LoadingPage popup_loading = new Popup_LoadingPage();
        this.ShowPopup(popup_loading);

        if (MediaPicker.Default.IsCaptureSupported)
        {
            FileResult? photo = null;
            try
            {
                photo = await MediaPicker.Default.PickPhotoAsync(null);
            }
            catch(Exception ex)
            {
                await DisplayAlert("Error", $"An error occurred: {ex.Message}", "Okay");
            }

            string photo_base64 = string.Empty;

            // photo is null when picking failed or returned nothing, and the logo is then left
            // unchanged.
            if (photo is not null)
            {
                try
                {
                    using(Stream stream = await photo.OpenReadAsync())
                    {
                        using(MemoryStream ms = new MemoryStream())
                        {
                            await stream.CopyToAsync(ms);
                            byte[] imageBytes = ms.ToArray();
                            photo_base64 = Convert.ToBase64String(imageBytes);
                        }
                    }
                }
                catch(Exception ex)
                {
                    await DisplayAlert("Error", $"An error occurred: {ex.Message}", "Okay");
                }

                // The logo is replaced only when encoding succeeded, so a failed read keeps the
                // previous image.
                if(!string.IsNullOrEmpty(photo_base64))
                {
                    ProjectLogo_Image.Base64Source = photo_base64;
                }
            }
        }

        await popup_loading.CloseAsync();
    }

    /// <summary>
    /// Both entries are checked without stopping at the first failure, so every invalid entry shows
    /// its message. The description is not validated.
    /// </summary>
    bool Validate()
    {
        bool isValid = true;

        if (!ProjectName_Entry.IsValid)
        {
            isValid = false;
            ProjectName_Entry.DisplayValidation();
        }

        if (!ProjectHourlyRate_Entry.IsValid)
        {
            isValid = false;
            ProjectHourlyRate_Entry.DisplayValidation();
        }

        return isValid;
    }

    async Task CreateProject()
    {
        if (!Validate()) { return; }

        Popup_LoadingPage popup_loading = new Popup_LoadingPage();
        this.ShowPopup(popup_loading);

        // The id joins Unix seconds and the name, for example 1700000000 and "Site" give
        // "1700000000_Site".
        string project_id = $"{DateTimeOffset.Now.ToUnixTimeSeconds()}_{ProjectName_Entry.Text}";

        string name = ProjectName_Entry.Text;
        string logo = ProjectLogo_Image.Base64Source;
        string description = string.IsNullOrEmpty(ProjectDescription_Entry.Text) ? "" : ProjectDescription_Entry.Text;
        // decimal.Parse uses the current culture, and an empty entry becomes 0. No EndDate is set
        // when a project is created.
        decimal hourly_rate = string.IsNullOrEmpty(ProjectHourlyRate_Entry.Text) ? 0.0M : decimal.Parse(ProjectHourlyRate_Entry.Text);

        ProjectModel new_project = new ProjectModel
        {
            Id = project_id,
            Name = name,
            Logo = logo,
            Description = description,
            HourlyRate = hourly_rate,
            StartDate = StartDate_Picker.Date.Value
        };

        App.app_controller.SaveProject(new_project);

        // The sync is started on the thread pool and not awaited, so navigation does not wait for
        // it.
        Task.Run(() => App.account_controller.SyncData());

        await popup_loading.CloseAsync();

        await Shell.Current.GoToAsync(@"..", true);

        // RestoreIAP refreshes IAP_AdsRemoved before it is read below.
        await App.ad_controller.RestoreIAP();

        if (!App.ad_controller.IAP_AdsRemoved)
        {
            App.ad_controller.AdActionClicked(1000);
        }
    }

    async Task UpdateProject()
    {
        if (!Validate()) { return; }

        Popup_LoadingPage popup_loading = new Popup_LoadingPage();
        this.ShowPopup(popup_loading);

        // The matching project in the controller's list is changed in place, and the whole list is
        // then written by SaveProjects_ToDevice.
        ProjectModel saved_project = App.app_controller.Projects.Where(x => x.Id == Project.Id).FirstOrDefault();
        saved_project.Logo = ProjectLogo_Image.Base64Source;
        saved_project.Name = ProjectName_Entry.Text;
        saved_project.Description = ProjectDescription_Entry.Text;
        saved_project.HourlyRate = string.IsNullOrEmpty(ProjectHourlyRate_Entry.Text) ? 0.0M : decimal.Parse(ProjectHourlyRate_Entry.Text);
        saved_project.StartDate = StartDate_Picker.Date.Value;
        saved_project.EndDate = EndDate_Picker.Date;

        App.app_controller.SaveProjects_ToDevice();

        Task.Run(() => App.account_controller.SyncData());

        await popup_loading.CloseAsync();

        await Shell.Current.GoToAsync(@"..", true);

        await App.ad_controller.RestoreIAP();

        if (!App.ad_controller.IAP_AdsRemoved)
        {
            App.ad_controller.AdActionClicked(1);
        }
    }

    async void DeleteProject()
    {
        if(await DisplayAlert("Delete Project", $"Are you sure want to delete {Project.Name}? This action cannot be undone.", "Yes", "No"))
        {
            Popup_LoadingPage popup_loading = new Popup_LoadingPage();
            this.ShowPopup(popup_loading);

            // The entry with the same Id is removed from the shared list before the list is
            // written to the device.
            App.app_controller.Projects.Remove(App.app_controller.Projects.Where(x => x.Id == Project.Id).FirstOrDefault());
            App.app_controller.SaveProjects_ToDevice();

            Task.Run(() => App.account_controller.SyncData());

            if(!App.ad_controller.IAP_AdsRemoved)
            {
                App.ad_controller.AdActionClicked(1);
            }

            // Goes back two levels, and the popup is closed only after navigation finishes.
            // IAP_AdsRemoved is read above without calling RestoreIAP first.
            await Shell.Current.GoToAsync("../..", true);

            await popup_loading.CloseAsync();
        }
    }

    /// <summary>
    /// query must hold a bool under "edit_project" and, in edit mode, a ProjectModel under
    /// "project". A missing key throws KeyNotFoundException, and a non-bool value fails the cast.
    /// </summary>
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (!(bool)query["edit_project"])
        {
            NewProject = true;
            EditProject = false;
        }
        else
        {
            NewProject = false;
            EditProject = true;
            Project = query["project"] as ProjectModel;
        }

        OnPropertyChanged(nameof(NewProject));
        OnPropertyChanged(nameof(EditProject));

        Init();
    }

    /// <summary>
    /// Returning true marks the hardware back press as handled, so BackButtonPressed alone decides
    /// whether to navigate.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        BackButtonPressed();

        return true;
    }

    private void BackButton_Clicked(object sender, EventArgs e)
    {
        BackButtonPressed();
    }

    private void NewProject_UploadImage_Tapped(object sender, TappedEventArgs e)
    {
        UploadProjectImage();
    }

    /// <summary>
    /// Awaited so that exceptions from CreateProject surface in this handler rather than being lost
    /// in an unobserved task.
    /// </summary>
    private async void CreateProject_Button_Clicked(object sender, EventArgs e)
    {
        await CreateProject();
    }

    private async void UpdateProject_Button_Clicked(object sender, EventArgs e)
    {
        await UpdateProject();
    }

    private void DeleteProject_Button_Clicked(object sender, EventArgs e)
    {
        DeleteProject();
    }
}
