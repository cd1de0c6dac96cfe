/*
 * Shows one session of a project: its date, times, length and tasks. Shell hands in the session
 * and the project as query parameters, and Update redraws everything each time the page appears,
 * including after a return from the edit or task pages. The same Session and Project objects are
 * passed on to EditSessionPage and NewTaskPage, and a tapped task is passed as the one to edit.
 */
using DataLibrary.Models;

namespace DevSesh.Views;

public partial class ViewSessionPage : ContentPage, IQueryAttributable
{
    #region Properties
    public ProjectModel Project { get; set; } = new ProjectModel();
    public SessionModel Session { get; set; } = new SessionModel();
    #endregion

    public ViewSessionPage()
    {
        InitializeComponent();
        // Same task cards as the project page builds.
        Tasks_CollectionView.ItemTemplate = ViewProjectPage.CreateTaskTemplate();
    }

    #region Methods
    // Reads the session again each time, so edited times and new, changed or deleted tasks show.
    private void Update()
    {
        // Null when ClockIn is missing, which leaves the label empty; the date uses the current
        // culture.
        SessionDate_Label.Text = Session.ClockIn?.ToString("MMM dd, yyyy");
        SessionTimes_Label.Text = Session.Display_ClockIn_To_ClockOut_TimeOnly;
        SessionLength_Label.Text = Session.Display_TimeElapsed_TimeOnly;

        // EditSessionPage needs a ClockOut, so only a finished session can be edited.
        EditSession_Button.IsVisible = Session.ClockOut != null;

        // Display_Color is not saved, so each task gets the task colour again on every redraw.
        Session.Tasks.ForEach(t => t.Display_Color = App.app_controller.ColorProfile.Tasks);
        // ToList makes a new list each time, so ItemsSource really changes and the view redraws;
        // setting the same list instance again would not refresh it.
        Tasks_CollectionView.ItemsSource = Session.Tasks.ToList();
        // Cleared so that tapping the task opened last still raises SelectionChanged.
        Tasks_CollectionView.SelectedItem = null;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Both keys must be present, because the dictionary indexer throws on a missing one.
        Session = query["session"] as SessionModel;
        Project = query["project"] as ProjectModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        Update();
    }
    #endregion

    #region Events
    private async void EditSession_Button_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("EditSessionPage", true, new Dictionary<string, object> { { "session", Session }, { "project", Project } });
    }

    private async void NewTask_Button_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("NewTaskPage", true, new Dictionary<string, object> { { "new_task", true }, { "session", Session }, { "task", new TaskModel() } });
    }

    private async void Tasks_CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection raises this again with nothing selected.
        if (Tasks_CollectionView.SelectedItem is not TaskModel task) return;

        await Shell.Current.GoToAsync("NewTaskPage", true, new Dictionary<string, object> { { "new_task", false }, { "session", Session }, { "task", task } });
        // Done after the navigation, so the task is no longer selected when the user comes back.
        Tasks_CollectionView.SelectedItem = null;
    }

    private async void Back_Button_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("..", true);
    }
    #endregion
}
