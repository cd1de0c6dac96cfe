using DataLibrary.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using System.Reflection;
using DataLibrary.Models;
using DataLibrary.Data;
using Microsoft.Maui.Layouts;
using CommunityToolkit.Maui.Converters;
using System.Threading.Tasks;
using Plugin.MauiMTAdmob; // Import the Plugin.MauiMTAdmob namespace
using Plugin.MauiMTAdmob.Extra;
using AndroidX.Annotations;
using DevSesh.Method;
using QuestPDF.Fluent;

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
    }

    private async void ContentPage_Loaded(object sender, EventArgs e)
    {
        await Update();
    }

    private async Task Update()
    {
        // Current_ProjectId comes from the "ProjectId" query key in ApplyQueryAttributes, not from
        // the ProjectId property. If no project is found, the page navigates back before anything
        // is bound.
        ProjectModel Project = await ProjectModel.GetAsync(Current_ProjectId);
        if (Project == null)
        {
            await Shell.Current.GoToAsync("..");
            return;
        }

        BindingContext = Project;
        ProjectLogo.Source = Project.Display_BurndownChart;

        isInitialized = true;

        var sessionsList = await Project.GetChildModels(async (ProjectModel p) => await p.Get_Sessions());
        foreach (SessionModel session in sessionsList)
        {
            // Every customer assigned to the project is passed to each session before the list is
            // shown.
            foreach (CustomerModel customer in Project.AssignedCustomers)
                session.EnsureChild<CustomerModel>(customer);
        }

        // The button's lowercased text is the sort key, so the button's captions must match the
        // keys Tools.SortModelCollection accepts.
        Tools.SortModelCollection(sessionsList, TimelineSort_Button.Text.ToLower());

        SessionsContainer.ItemsSource = sessionsList;
        // Selection is cleared on every reload, so only a linked session gets selected.
        SessionsContainer.SelectedItem = null;
        if (SessionId != null)
        {
            SessionModel sessionModel = await SessionModel.GetAsync(SessionId);
            SessionsContainer.SelectedItem = sessionModel;
            await Shell.Current.DisplayAlert("Please Note: ", "QR Code can be used to troubleshoot a Session from the Timeline.", "Ok");
            // SessionId is cleared after one use, so a later Update does not reselect the session
            // or show the alert again.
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
            // ProjectModel context, which Update sets, matches neither branch.
            if (BindingContext is CustomerModel Customer)
            {
                foreach (PropertyInfo prop in typeof(CustomerModel).GetProperties())
                    OnPropertyChanged(prop.Name);
            }
            else if (BindingContext is SessionModel session)
            {
                foreach (PropertyInfo prop in typeof(SessionModel).GetProperties())
                    OnPropertyChanged(prop.Name);
                if (session.SelectedChild.AssignedTask != null)
                {
                    foreach (PropertyInfo prop in typeof(TaskModel).GetProperties())
                        OnPropertyChanged(prop.Name);
                }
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
        if (query.ContainsKey("SessionId"))
        {
            SessionId = query["SessionId"].ToString();
        }

        if (query.ContainsKey("TaskId"))
        {
            Current_TaskId = query["TaskId"].ToString();
        }
    }
}
