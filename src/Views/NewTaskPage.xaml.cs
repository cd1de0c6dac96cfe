/*
 * One page handles both creating and editing a single task inside a session, choosing its mode
 * from navigation query values. Shell navigation calls ApplyQueryAttributes, which sets Session,
 * SessionTask and the mode flags and then runs Init to fill and limit the entries. The create,
 * update and delete paths each change the received session or task in place, save projects to the
 * device, start an account sync without awaiting it, may trigger an ad action, and navigate back
 * one level. Toolbar and hardware back presses share one unsaved-changes check.
 */
using CommunityToolkit.Maui.Views;
using DataLibrary.Models;
using DevSesh.Custom_Controls;

namespace DevSesh.Views;

public partial class NewTaskPage : ContentPage, IQueryAttributable
{
    /// <summary>
    /// ApplyQueryAttributes always sets these two flags to opposite values, so exactly one mode is
    /// active after navigation.
    /// </summary>
    public bool NewTask { get; set; }
    public bool EditTask { get; set; }

    int max_task_name_length    = 30;
    int max_task_description_length = 120;

    /// <summary>
    /// These defaults only last until ApplyQueryAttributes replaces them; its `as` casts yield null
    /// when a query value has another type.
    /// </summary>
    public ProjectModel Project { get; set; } = new ProjectModel();
    public SessionModel Session { get; set; } = new SessionModel();
    public TaskModel SessionTask { get; set; } = new TaskModel();

    public NewTaskPage()
    {
        InitializeComponent();
        BindingContext = this;
    }

    /// <summary>
    /// This must run after the mode flags and SessionTask are set. In edit mode it copies the
    /// task's name and description into the entries, and BackButton later compares against those
    /// same values. In new mode, focus waits for the entry's Loaded event because the control may
    /// not be on screen yet.
    /// </summary>
    private void Init()
    {
        if (NewTask == true)
        {
            PageTitle_Label.Text = "New Task";
            TaskName_Entry.MaxLength = max_task_name_length;
            TaskDescription_Entry.MaxLength = max_task_description_length;

            TaskName_Entry.Loaded += (sender, e) => TaskName_Entry.Focus();
        }

        if (EditTask == true)
        {
            PageTitle_Label.Text = "Edit Task";
            TaskName_Entry.Text = SessionTask.Name;
            TaskName_Entry.MaxLength = max_task_name_length;
            TaskDescription_Entry.Text = SessionTask.Description;
            TaskDescription_Entry.MaxLength = max_task_description_length;
        }
    }

    async Task CreateTask()
    {
        if (Validate() == false)
        {
            return;
        }

        Popup_LoadingPage popup_loading = new Popup_LoadingPage();
        this.ShowPopup(popup_loading);

        // The id is the current Unix time in seconds plus "_task", so a creation at second
        // 1700000000 gets "1700000000_task".
        string task_id = $"{DateTimeOffset.Now.ToUnixTimeSeconds()}_task";
        string task_name = TaskName_Entry.Text;
        // The description is trimmed and null or empty becomes "", while the name is stored as
        // typed.
        string task_description = string.IsNullOrEmpty(TaskDescription_Entry.Text) ? "" : TaskDescription_Entry.Text.Trim();

        TaskModel newTask = new TaskModel()
        {
            Id = task_id,
            Name = task_name,
            Description = task_description,
            Display_Color = App.app_controller.ColorProfile.Tasks
        };

        // The task is added to the session object received through navigation, which
        // SaveProjects_ToDevice then writes out.
        Session.Tasks.Add(newTask);
        await App.app_controller.SaveProjects_ToDevice();

        // save in background
        _ = Task.Run(() => App.account_controller.SyncData());

        // show ad
        if (App.ad_controller.IAP_AdsRemoved == false) App.ad_controller.AdActionClicked(1);

        // The page navigates back first and the loading popup is closed afterwards.
        await Shell.Current.GoToAsync("..", true);
        await popup_loading.CloseAsync();
    }

    async Task UpdateTask()
    {
        if (Validate() == false)
        {
            return;
        }

        Popup_LoadingPage popup_loading = new Popup_LoadingPage();
        this.ShowPopup(popup_loading);

        SessionTask.Name = TaskName_Entry.Text;
        SessionTask.Description = TaskDescription_Entry.Text.Trim();
        await App.app_controller.SaveProjects_ToDevice();

        // save in background
        _ = Task.Run(() => App.account_controller.SyncData());

        // show ad
        if (App.ad_controller.IAP_AdsRemoved == false) App.ad_controller.AdActionClicked(1);

        await Shell.Current.GoToAsync("..", true);
        await popup_loading.CloseAsync();
    }

    async Task DeleteTask()
    {
        bool result = await DisplayAlert("Delete Task", "Are you sure you want to delete this task? This action cannot be undone.", "Yes", "No");

        if (result == true)
        {
            // The task is matched by Id, not by reference, so the session's own list entry is
            // removed.
            Session.Tasks.Remove(Session.Tasks.Where(x => x.Id == this.SessionTask.Id).FirstOrDefault());
            await App.app_controller.SaveProjects_ToDevice();

            // save in background
            _ = Task.Run(() => App.account_controller.SyncData());

            // show ad
            if (App.ad_controller.IAP_AdsRemoved == false) App.ad_controller.AdActionClicked(1);

            await Shell.Current.GoToAsync("..", true);
        }
    }

    /// <summary>
    /// Only the name entry is checked; DisplayValidation shows the control's feedback when it
    /// reports invalid.
    /// </summary>
    bool Validate()
    {
        bool valid = true;

        if (TaskName_Entry.IsValid == false)
        {
            valid = false;
            TaskName_Entry.DisplayValidation();
        }

        return valid;
    }

    /// <summary>
    /// This is async void because both the click handler and OnBackButtonPressed call it without
    /// awaiting.
    /// </summary>
    async void BackButton()
    {
        bool unsavedChanges = false;

        if(NewTask == true)
        {
            if(string.IsNullOrEmpty(TaskName_Entry.Text) == false) unsavedChanges = true;

            if(string.IsNullOrEmpty(TaskDescription_Entry.Text) == false) unsavedChanges = true;
        }

        if(EditTask == true)
        {
            // Any difference from the values Init copied in counts as a change, even if the user
            // typed the original text back afterwards.
            if(TaskName_Entry.Text != SessionTask.Name) unsavedChanges = true;

            if (TaskDescription_Entry.Text != SessionTask.Description) unsavedChanges = true;
        }

        if(unsavedChanges == true)
        {
            bool result = await DisplayAlert("Unsaved Changes", "You have unsaved changes that will be lost. Are you sure you want to go back?", "Yes", "No");

            if(result == true)
            {
                await Shell.Current.GoToAsync("..", true);
            }
        }
        else
        {
            await Shell.Current.GoToAsync("..", true);
        }
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Indexing throws if "new_task" is missing, and the cast throws if its value is not a
        // bool.
        bool new_task = (bool)query["new_task"];
        Session = query["session"] as SessionModel;
        SessionTask = query["task"] as TaskModel;

        if (new_task == true)
        {
            NewTask = true;
            EditTask = false;
        }
        else
        {
            NewTask = false;
            EditTask = true;
        }
        OnPropertyChanged(nameof(NewTask));
        OnPropertyChanged(nameof(EditTask));
        Init();
    }

    private async void CreateTask_Button_Clicked(object sender, EventArgs e)
    {
        await CreateTask();
    }

    private async void DeleteTask_Button_Clicked(object sender, EventArgs e)
    {
        await DeleteTask();
    }

    private async void UpdateTask_Button_Clicked(object sender, EventArgs e)
    {
        await UpdateTask();
    }

    private void BackButton_Clicked(object sender, EventArgs e)
    {
        BackButton();
    }

    /// <summary>
    /// Returning true cancels the default back navigation, leaving BackButton to decide whether to
    /// leave.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        BackButton();
        return true;
    }
}
