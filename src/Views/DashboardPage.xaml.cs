/*
 * The dashboard page binds to itself, waits for the app controller to finish loading projects,
 * stamps colors and a computed card height onto every project, session and task, and shows the
 * projects in a grid. Each time it appears it may prompt for login, reloads data and shows or
 * removes a banner ad depending on the in-app purchase state. Navigation to project, new-project
 * and profile pages shares one is_busy flag that OnAppearing clears.
 */
using CommunityToolkit.Maui.Views;
using DataLibrary.Models;
using DevSesh.Custom_Controls;
using Microsoft.Maui.Devices;
using Plugin.MauiMTAdmob.Controls;
using System.Collections.ObjectModel;

namespace DevSesh.Views;

public partial class DashboardPage : ContentPage
{
    public DeveloperModel? Developer { get; set; }

    public ObservableCollection<ProjectModel> Projects { get; set; } = [];

    /// <summary>
    /// Set by each navigation method and cleared only in OnAppearing, so further taps are ignored
    /// until the page appears again.
    /// </summary>
    bool is_busy = false;
    ProjectModel? selectedItem;

    public ProjectModel? SelectedItem
    {
        get => selectedItem;
        // A non-null value runs ProjectSelected, which builds its navigation parameters before its
        // first await, so it still sees the item; resetting to null re-enters this setter but
        // skips the null check, allowing the same item to be picked again.
        set
        {
            selectedItem = value;
            OnPropertyChanged(nameof(SelectedItem));
            if (selectedItem != null)
            {
                ProjectSelected();
                SelectedItem = null;
            }
        }
    }
    public Color Color_Projects
    {
        get { return App.app_controller.ColorProfile.Projects; }
        // The getter always reads the live color profile; the setter ignores its value and only
        // raises change notification, so any assignment refreshes the bindings.
        set
        {
            OnPropertyChanged(nameof(Color_Projects));
        }
    }
    public Color Color_Sessions
    {
        get { return App.app_controller.ColorProfile.Sessions; }
        set
        {
            OnPropertyChanged(nameof(Color_Sessions));
        }
    }
    public Color Color_Tasks
    {
        get { return App.app_controller.ColorProfile.Tasks; }
        set
        {
            OnPropertyChanged(nameof(Color_Tasks));
        }
    }
    public DashboardPage()
    {
        InitializeComponent();
        this.BindingContext = this;

        SetAppTheme();
    }
    private void SetAppTheme()
    {
        // Theme names other than these three leave the current app theme unchanged.
        try
        {
            switch (App.app_controller.AppTheme)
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
        }
        catch { }
    }
    public async void HandleAds()
    {
        // Purchases are restored before the ads-removed flag is read.
        await App.ad_controller.RestoreIAP();

        if (App.ad_controller.IAP_AdsRemoved)
        {
            AdContainer.IsVisible = false;
            AdContainer.IsEnabled = false;

            AdContainer.Clear();
        }
        else
        {
            AdContainer.IsVisible = true;
            AdContainer.IsEnabled = true;

            // Prevents stacking another banner on each reappearance.
            if (AdContainer.Children.Count > 0) return;

            var admobView = new MTAdView();
            // 50 on phones, 90 on other idioms.
            admobView.HeightRequest = DeviceInfo.Idiom == DeviceIdiom.Phone ? 50 : 90;
            admobView.AdsId = App.ad_controller.admob_bannerID_Android;

            AdContainer.Add(admobView);

            App.app_controller.SaveActivity(DataLibrary.ACTIVITIES.DISPLAYED_AD, "Page: " + nameof(DashboardPage));
        }
    }
    private async void LoadData()
    {
        NoDataFound_Container.IsVisible = false;
        DummyWall.IsVisible = true;

        // Polls every 100 ms until loading finishes, with no timeout.
        while (!App.app_controller.projects_loaded)
        {
            await Task.Delay(100);
        }

        App.app_controller.Projects.ForEach(x => x.Display_Color = App.app_controller.ColorProfile.Projects);
        App.app_controller.Projects.ForEach(p => p.Sessions.ForEach(s => s.Display_Color = App.app_controller.ColorProfile.Sessions));
        App.app_controller.Projects.ForEach(p => p.Sessions.ForEach(s => s.Tasks.ForEach(t => t.Display_Color = App.app_controller.ColorProfile.Tasks)));

        // For example, a width of 800 with span 2 gives 400 - 30 = 370, and 370 / 1.77 ≈ 209.04,
        // which the int cast below truncates to 209.
        double sectionwidth = (Projects_CollectionView.Width / GridItemLayout_CollectionView.Span) - 30;
        double top_section_height = sectionwidth / 1.7700;

        App.app_controller.Projects.ForEach(x => x.Display_TopSectionHeight = (int)top_section_height);

        // A new collection replaces the old one, so the change notification is needed for the view
        // to rebind.
        Projects = new ObservableCollection<ProjectModel>(App.app_controller.Projects);
        OnPropertyChanged(nameof(Projects));

        NoDataFound_Container.IsVisible = Projects.Count == 0;

        Developer = App.app_controller.Developer;
        OnPropertyChanged(nameof(Developer));

        // Rebuilt on every load so the header reflects the current developer.
        Shell.Current.FlyoutHeader = new DevSesh.Views.Flyout.Flyout_Header();

        Color_Projects = App.app_controller.ColorProfile.Projects;
        Color_Sessions = App.app_controller.ColorProfile.Sessions;
        Color_Tasks = App.app_controller.ColorProfile.Tasks;

        DummyWall.IsVisible = false;
    }
    private async void OpenNewProjectPage()
    {
        Popup_LoadingPage popup_loading = new();
        this.ShowPopup(popup_loading);

        // The project limit is checked before is_busy, so the upgrade popup can show even while
        // another navigation is pending.
        if (App.app_controller.Projects.Count >= App.ad_controller.MaxProjectsBeforePro
            && !App.ad_controller.IAP_AdsRemoved)
        {
            await popup_loading.CloseAsync();
            Popup_UpgradeProject();
            return;
        }

        if (is_busy) { await popup_loading.CloseAsync(); return; }
        is_busy = true;

        await popup_loading.CloseAsync();
        // An empty ProjectModel with edit_project false opens the page in create mode.
        await Shell.Current.GoToAsync("NewProjectPage", true, new Dictionary<string, object> { { "edit_project", false }, { "project", new ProjectModel() } });
    }
    private void Popup_UpgradeProject()
    {
        Popup_UpgradePage popup_upgrade = new();
        this.ShowPopup(popup_upgrade);
    }
    private async void Popup_ProModeLogin()
    {
        await Task.Delay(250);
        // Guests and logged-in users are not prompted; data reloads only when the popup returns
        // true.
        if (!App.account_controller.UserLoggedIn && !App.account_controller.LoggedInAsGuest)
        {
            Popup_LoginPage popup = new();
            object result = await this.ShowPopupAsync(popup);

            if (result is bool logged_in)
            {
                if (logged_in) LoadData();
            }
        }
    }
    private async void ProjectSelected()
    {
        if (is_busy) return;
        is_busy = true;

        await Shell.Current.GoToAsync("ViewProjectPage", true, new Dictionary<string, object>()
        {
            { "project", SelectedItem }
        });

        // Clearing to null does not re-trigger selection.
        SelectedItem = null;

        if (!App.ad_controller.IAP_AdsRemoved)
        {
            App.ad_controller.AdActionClicked(1);
        }
    }
    private async void UpdateDeveloperProfile()
    {
        if (is_busy) return;
        is_busy = true;

        await Shell.Current.GoToAsync("EditDeveloperPage", true);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // None of the following calls are awaited, so login, loading and ads run concurrently and
        // is_busy is cleared immediately.
        await Task.Delay(25);
        Popup_ProModeLogin();

        LoadData();

        HandleAds();

        is_busy = false;
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true suppresses default back navigation and toggles the flyout instead.
        Shell.Current.FlyoutIsPresented = !Shell.Current.FlyoutIsPresented;
        return true;
    }

    private void NewProject_Button_Clicked(object sender, EventArgs e)
    {
        OpenNewProjectPage();
    }
    private void UpdateDeveloperProfile_Tapped(object sender, TappedEventArgs e)
    {
        UpdateDeveloperProfile();
    }
}
