using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using System.Reflection;
using DataLibrary.Models;
using Microsoft.Maui.Layouts;
using System.Threading.Tasks;
using DevSesh.Method;
using CommunityToolkit.Maui.Views;
using DevSesh.Custom_Controls;

namespace DevSesh.Views;

[QueryProperty(nameof(ProjectId), "ProjectId")]
[QueryProperty(nameof(TaskId), "TaskId")]
[QueryProperty(nameof(SessionId), "SessionId")]
public partial class ViewProjectPage : ContentPage, IQueryAttributable
{
    public string ProjectId { get; set; }
    public string TaskId { get; set; }
    public string SessionId { get; set; }

    private bool isInitialized = false;
    // Current_ProjectId comes from the "project" query; Current_TaskId from "TaskId".
    string Current_ProjectId;
    string Current_TaskId;
    // The project shown, set by Update as the binding context.
    ProjectModel Current_Project => BindingContext as ProjectModel;

    public ViewProjectPage()
    {
        InitializeComponent();
        // Each card is built in code and binds to session display properties. The grid has no rows
        // or columns, so both stacks share one cell: the date stack sits on the left and the
        // task/time stack overlaps it, held to the right by End alignment.
        SessionsContainer.ItemTemplate = new DataTemplate(() =>
        {
            var border = new Border
            {
                StrokeShape = new Microsoft.Maui.Controls.Shapes.Rectangle(),
            };
            border.SetBinding(Border.BackgroundColorProperty, "Display_Color2");

            var label_Day = new Label
            {
                TextColor = Colors.White,
                FontAttributes = FontAttributes.Bold
            }; label_Day.SetBinding(Label.TextProperty, "ClockIn", stringFormat: "{0:MMM dd, yyyy}");

            var label_TotalTime = new Label
            {
                TextColor = Colors.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            }; label_TotalTime.SetBinding(Label.TextProperty, "Display_ClockIn_To_ClockOut_TimeOnly");

            var verticalStackLayout_Task = new VerticalStackLayout()
            {
                VerticalOptions = LayoutOptions.Center
            };
            verticalStackLayout_Task.Children.Add(label_Day);
            verticalStackLayout_Task.Children.Add(label_TotalTime);

            var label_NumberOfTasks = new Label
            {
                TextColor = Colors.White,
                FontAttributes = FontAttributes.Bold
            }; label_NumberOfTasks.SetBinding(Label.TextProperty, "Display_NumberOfTasks");
            // The leading space keeps the word apart from the count label beside it in the
            // horizontal stack.
            var label_Task = new Label
            {
                TextColor = Colors.White,
                Text = " Tasks",
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            var horizontalStackLayout_Task = new HorizontalStackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            horizontalStackLayout_Task.Children.Add(label_NumberOfTasks);
            horizontalStackLayout_Task.Children.Add(label_Task);

            var label_TimeElapsed = new Label
            {
                TextColor = Colors.White,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.End
            }; label_TimeElapsed.SetBinding(Label.TextProperty, "Display_TimeElapsed_TimeOnly");

            var verticalStackLayout_TaskandTime = new VerticalStackLayout()
            {
                HorizontalOptions = LayoutOptions.End
            };
            verticalStackLayout_TaskandTime.Children.Add(horizontalStackLayout_Task);
            verticalStackLayout_TaskandTime.Children.Add(label_TimeElapsed);

            var grid = new Grid
            {
                Margin = 10,
            };
            grid.Children.Add(verticalStackLayout_Task);
            grid.Children.Add(verticalStackLayout_TaskandTime);
            border.Content = grid;
            return border;
        });

        // The timer starts once with the page and runs for its lifetime.
        UpdateSessionTimer();
    }

    private async void ContentPage_Loaded(object sender, EventArgs e)
    {
        await Update();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Shows the current state each time the page comes back, e.g. from a session or an edit.
        await Update();
    }

    private async Task Update()
    {
        // Current_ProjectId comes from the "project" query key in ApplyQueryAttributes, not from
        // the ProjectId property. If no project is found, the page navigates back before anything
        // is bound.
        ProjectModel Project = App.app_controller.Projects.FirstOrDefault(x => x.Id == Current_ProjectId);
        if (Project == null)
        {
            await Shell.Current.GoToAsync("..");
            return;
        }

        // An edit changes the same instance, so the context is cleared first for the bindings to read it again.
        BindingContext = null;
        BindingContext = Project;
        ProjectLogo.Base64Source = Project.Logo;

        isInitialized = true;

        // The running session, if any, drives the timer labels and which of Start/End shows.
        active_session = Project.Sessions.FirstOrDefault(x => x.ClockOut == null);
        active_session_found = active_session != null;
        StartSession_Button.IsVisible = !active_session_found;
        EndSession_Button.IsVisible = active_session_found;
        if (!active_session_found) CurrentSessionStarted_Label.Text = CurrentSessionTimeElapsed_Label.Text = "";

        // A copy, so the list shown is a new instance on every reload.
        var sessionsList = Project.Sessions.ToList();
        foreach (SessionModel session in sessionsList)
        {
            // Every session takes the current session colour before the list is shown.
            session.Display_Color = App.app_controller.ColorProfile.Sessions;
        }

        // The button's lowercased text is the sort key, so the button's captions must match the
        // keys Tools.SortModelCollection accepts.
        Tools.SortModelCollection(sessionsList, TimelineSort_Button.Text.ToLower());

        SessionsContainer.ItemsSource = sessionsList;
        // Selection is cleared on every reload, so only a linked session gets selected.
        SessionsContainer.SelectedItem = null;
        if (SessionId != null)
        {
            SessionModel sessionModel = sessionsList.FirstOrDefault(x => x.Id == SessionId);
            SessionsContainer.SelectedItem = sessionModel;
            // SessionId is cleared after one use, so a later Update does not reselect the session
            // or open it again.
            SessionId = null;
            return;
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // Manually notify specific properties if needed
        if (BindingContext != null)
        {
            // Every public property name of the context type is raised on the page itself. A
            // ProjectModel context, which Update sets, does not match.
            if (BindingContext is SessionModel session)
            {
                foreach (PropertyInfo prop in typeof(SessionModel).GetProperties())
                    OnPropertyChanged(prop.Name);
            }
        }
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // The ProjectId and TaskId keys go to the Current_ members, while SessionId goes to its
        // property. A missing key keeps the earlier value.
        if (query.ContainsKey("ProjectId"))
        {
            Current_ProjectId = query["ProjectId"].ToString();
        }
        // The dashboard passes the ProjectModel itself under "project"; Update looks it up by id.
        if (query.TryGetValue("project", out var project))
        {
            Current_ProjectId = (project as ProjectModel)?.Id;
        }
        if (query.ContainsKey("SessionId"))
        {
            SessionId = query["SessionId"].ToString();
        }

        if (query.ContainsKey("TaskId"))
        {
            Current_TaskId = query["TaskId"].ToString();
        }
        // Without the key the label keeps whatever text it already has; a value that is not a
        // string makes the cast throw.
        if (query.ContainsKey("ProjectName")) 
        {
            Lbl_ProjectName.Text = (string)query["ProjectName"];
        }
    }

    internal static DataTemplate CreateTaskTemplate()
    {
        // The factory runs once per item, so every task card gets its own views bound to that
        // TaskModel.
        return new DataTemplate(() =>
        {
            var card = new Border
            {
                StrokeShape = new Microsoft.Maui.Controls.Shapes.Rectangle()
            };
            card.SetBinding(VisualElement.BackgroundColorProperty, nameof(TaskModel.Display_Color2));

            var grid = new Grid
            {
                Margin = new Thickness(10),
                VerticalOptions = LayoutOptions.Center
            };

            // Added first, this Entry shares the grid's single cell with the text stack, which
            // draws over it; InputTransparent keeps it from taking touches.
            grid.Children.Add(new Entry
            {
                IsEnabled = false,
                InputTransparent = true
            });

            var textStack = new VerticalStackLayout
            {
                VerticalOptions = LayoutOptions.Center
            };

            var nameLabel = new Label
            {
                TextColor = Colors.White,
                FontAttributes = FontAttributes.Bold
            };
            nameLabel.SetBinding(Label.TextProperty, nameof(TaskModel.Name));
            textStack.Children.Add(nameLabel);

            var descriptionLabel = new Label
            {
                TextColor = Colors.White,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 2
            };
            descriptionLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, descriptionLabel.GetType());
            descriptionLabel.SetBinding(Label.TextProperty, nameof(TaskModel.Display_Description));
            textStack.Children.Add(descriptionLabel);

            grid.Children.Add(textStack);
            card.Content = grid;
            return card;
        });
    }

    #region SESSION TIMER
    /// <summary>
    /// Runs for the page's lifetime and never returns; as async void, an exception here is not
    /// observed by any caller.
    /// </summary>
    private async void UpdateSessionTimer()
    {
        while (true)
        {
            if (active_session_found)
            {
                CurrentSessionStarted_Label.Text = "Session started: " + active_session.ClockIn.Value.ToString("h:mm tt");

                TimeSpan elapsed = DateTime.Now - active_session.ClockIn.Value;

                CurrentSessionTimeElapsed_Label.Text = ConvertTimeElapsed(elapsed);
            }

            // Awaiting keeps the UI thread free between ticks, so labels refresh about once a
            // second.
            await Task.Delay(1000);
        }
    }
    #endregion SESSION TIMER

    #region SESSION
    // The project's running session (no ClockOut), set by Update.
    SessionModel active_session;
    bool active_session_found = false;

    // e.g. 1 hour 5 minutes 9 seconds → "01:05:09"
    private static string ConvertTimeElapsed(TimeSpan elapsed)
    {
        return $"{(int)elapsed.TotalHours:00}:{elapsed.Minutes:00}:{elapsed.Seconds:00}";
    }

    private async void StartSession()
    {
        if (Current_Project == null || active_session_found) return;

        Popup_SessionSettings popup = new Popup_SessionSettings();
        object result = await this.ShowPopupAsync(popup);

        if (result is bool start_session && start_session)
        {
            Current_Project.Sessions.Add(new SessionModel { Id = $"{DateTimeOffset.Now.ToUnixTimeSeconds()}_session", ClockIn = DateTime.Now });
            await App.app_controller.SaveProjects_ToDevice();

            // save in background
            _ = Task.Run(() => App.account_controller.SyncData());
            await Update();
        }
    }

    private async void EndSession()
    {
        if (!active_session_found) return;

        active_session.ClockOut = DateTime.Now;
        await App.app_controller.SaveProjects_ToDevice();

        // save in background
        _ = Task.Run(() => App.account_controller.SyncData());
        await Update();
    }
    #endregion SESSION

    #region HANDLERS
    private void StartSession_Button_Clicked(object sender, EventArgs e)
    {
        StartSession();
    }

    private void EndSession_Button_Clicked(object sender, EventArgs e)
    {
        EndSession();
    }

    private async void EditProject_Button_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("NewProjectPage", true, new Dictionary<string, object> { { "edit_project", true }, { "project", Current_Project } });
    }

    private async void TimelineSort_Button_Clicked(object sender, EventArgs e)
    {
        // Flips between the two sort keys, then reloads the list in the new order.
        TimelineSort_Button.Text = TimelineSort_Button.Text == "Newest" ? "Oldest" : "Newest";
        await Update();
    }

    private async void SessionsContainer_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection raises this again with nothing selected.
        if (SessionsContainer.SelectedItem is not SessionModel session) return;

        await Shell.Current.GoToAsync("ViewSessionPage", true, new Dictionary<string, object> { { "session", session }, { "project", Current_Project } });
        SessionsContainer.SelectedItem = null;
    }
    #endregion HANDLERS
}
