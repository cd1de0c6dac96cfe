// Project page, session timer, view/edit/delete a session, new/edit/delete a task.
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using DataLibrary.Models;
using Xunit;

namespace DevSesh.Tests;

public class SessionTests : PhoneTest
{
    /// <summary>
    /// Night + 3h15m ends at 01:30 on Mar 11, past midnight. Morning + 2.5 h ends at 11:30 on Mar
    /// 12.
    /// </summary>
    static readonly DateTime Night = new(2024, 3, 10, 22, 15, 0), Morning = new(2024, 3, 12, 9, 0, 0);

    // Overnight session (with a task) and a later morning session, 2hrs 30mins
    static SessionModel[] Two() =>
    [
        new() { Id = "1_session", ClockIn = Night, ClockOut = Night.AddHours(3).AddMinutes(15), Tasks = [new() { Id = "1_task", Name = "Fix login", Description = "Null check" }] },
        new() { Id = "2_session", ClockIn = Morning, ClockOut = Morning.AddHours(2.5) },
    ];

    // A project with these sessions on the device, opened from the Dashboard as a guest
    string Open(params SessionModel[] sessions)
    {
        // Starts on a clean device folder so the project saved next is the only one.
        Start();
        // Saves through the controller before any sign-in. The non-empty Logo makes the page show
        // a picture.
        phone.OnUi(() => App.app_controller.SaveProject(new ProjectModel { Id = "1_Alpha", Name = "Alpha", Logo = "iVBORw0KGgo=", Sessions = [.. sessions] }));
        // Continuing as guest loads the Dashboard from the device; item 1 is the saved project.
        return Run("tap Continue as Guest", "tap item 1");
    }

    /// <summary>
    /// A copy of the in-memory sessions of the first project, taken on the UI thread.
    /// </summary>
    List<SessionModel> Sessions() => phone.OnUi(() => App.app_controller.Projects[0].Sessions.ToList());
    /// <summary>
    /// Reads the device file directly, to check what was written rather than what is in memory. It
    /// uses phone1 and the file's first project.
    /// </summary>
    List<SessionModel> Saved() => JsonSerializer.Deserialize<List<ProjectModel>>(File.ReadAllText(Path.Combine(root, "phone1", "AppData", "projects.json")))[0].Sessions;
    // The elapsed-time label once the 1-second timer has changed it from `old` (up to 4 s)
    string Elapsed(string old = "")
    {
        // Starting from old, so the loop runs until the text differs.
        string now = old;
        // Polls every 100 ms for up to 40 tries. If the label never changes, old is returned, and
        // the caller's pattern fails.
        for (int i = 0; i < 40 && now == old; i++, Thread.Sleep(100))
            now = Regex.Match(phone.Screen(), "\"([^\"]*)\"   #CurrentSessionTimeElapsed_Label").Groups[1].Value;
        return now;
    }

    [Fact]
    public void ProjectPage_ShowsNameLogoAndTimelineNewestFirst_AndTheSortFlips()
    {
        string screen = Open(Two());
        Assert.Contains("Image (picture)   #ProjectLogo", screen);
        Assert.Contains("\"Alpha\"   #Lbl_ProjectName", screen);
        // The morning session has no tasks and lasts 2.5 h, shown as "2hrs 30mins".
        string morning = "\"Mar 12, 2024\"\\s+\"9:00 AM - 11:30 AM\"\\s+\"0\"\\s+\" Tasks\"\\s+\"2hrs 30mins\"";
        // The overnight session keeps its start date, shows its end as 1:30 AM, and has one task.
        string night = "\"Mar 10, 2024\"\\s+\"10:15 PM - 1:30 AM\"\\s+\"1\"\\s+\" Tasks\"\\s+\"3hrs 15mins\"";
        // Newest first: morning (Mar 12) is item 1 and night (Mar 10) is item 2.
        Assert.Matches($"item 1\\s+{morning}\\s+- item 2\\s+{night}", screen);
        Assert.True(phone.OnUi(() => Sessions().All(s => s.Display_Color == App.app_controller.ColorProfile.Sessions)));

        // Tapping the "Newest" toggle flips to oldest first, and the button then reads "Oldest".
        Assert.Matches($"\\[Oldest\\][\\s\\S]*item 1\\s+{night}\\s+- item 2\\s+{morning}", Run("tap Newest"));
        Assert.Matches($"\\[Newest\\][\\s\\S]*item 1\\s+{morning}", Run("tap Oldest"));
    }

    [Fact]
    public void StartSession_OnAProjectMadeInTheUi_CancelAddsNothing_StartRunsTheTimer_DashboardSaysActive()
    {
        StartAsGuest();
        // The project is made through the UI, so it is the only card (item 1).
        string screen = Run("tap New Project", "type Project Name Beta", "tap Create Project", "tap item 1", "tap Start Session");
        Assert.Contains("--- popup Popup_SessionSettings", screen);
        // The settings popup's Container_Grid must not ask for more than the screen's width.
        AssertPopupFitsTheScreen("Container_Grid");
        screen = Run("tap Cancel");
        Assert.Contains("\"No sessions yet\"", screen);
        // Cancel adds no session.
        Assert.Empty(Sessions());

        // The first tap opens the popup, and the second hits the popup's own Start Session.
        Run("tap Start Session", "tap Start Session");
        SessionModel s = Assert.Single(Sessions());
        // A running session has no ClockOut, and its ClockIn is within the last 10 s.
        Assert.True(s.ClockOut == null && (DateTime.Now - s.ClockIn.Value).TotalSeconds < 10);
        // The started session is already written to the device file.
        Assert.NotNull(Assert.Single(Saved()).ClockIn);
        // The inner call waits for the first value and the outer one for the next tick, which must
        // still be under 10 s.
        Assert.Matches("^00:00:0\\d$", Elapsed(Elapsed()));
        // the labels are written on the timer's tick, so read once it has ticked
        Assert.Contains($"\"Session started: {s.ClockIn:h:mm tt}\"", phone.Screen());

        // The Dashboard marks a project with a running session as Active.
        Assert.Matches("\"Active\"\\s+\"Beta\"", Run("back"));
    }

    [Fact]
    public void EndSession_StopsTheTimer_AndTheSessionJoinsTheTimelineFinished()
    {
        // 3600 + 5×60 + 9 = 3909 s ago, so the timer reads 01:05:09.
        Open(new SessionModel { Id = "3_session", ClockIn = DateTime.Now.AddSeconds(-(3600 + 5 * 60 + 9)) });
        // Seconds 09 to 19 are accepted, because the label is read after the first tick.
        Assert.Matches("^01:05:(09|1\\d)$", Elapsed());

        string screen = Run("tap End Session");
        SessionModel s = Assert.Single(Sessions());
        // ClockOut is set to now, within a 10 s margin.
        Assert.InRange((DateTime.Now - s.ClockOut.Value).TotalSeconds, 0, 10);
        Assert.NotNull(Assert.Single(Saved()).ClockOut);
        // Once the session ends, the timer label goes and the start button returns.
        Assert.DoesNotContain("#CurrentSessionTimeElapsed_Label", screen);
        Assert.Contains("[Start Session]", screen);
        // The length drops seconds: 3909 s shows as "1hrs 5mins".
        Assert.Matches($"\"{s.ClockIn:h:mm tt} - {s.ClockOut:h:mm tt}\"\\s+\"0\"\\s+\" Tasks\"\\s+\"1hrs 5mins\"", screen);
        Assert.DoesNotContain("\"Active\"", Run("back"));
    }

    [Fact]
    public void ViewSession_ShowsDateTimesLengthAndTasks_AndEditOnlyWhenFinished()
    {
        // The running third session is newest, so it is item 1 and the overnight one is item 3.
        Open([.. Two(), new SessionModel { Id = "3_session", ClockIn = DateTime.Now }]);
        string screen = Run("tap item 3");
        // Item 3 is the overnight session, with its date, times and length on the detail page.
        Assert.Matches("\"Mar 10, 2024\"\\s+#SessionDate_Label\\s+\"10:15 PM - 1:30 AM\"\\s+#SessionTimes_Label\\s+\"3hrs 15mins\"", screen);
        // Its task lists name and description.
        Assert.Matches("- item 1\\s+Entry[^\\n]*\\s+\"Fix login\"\\s+\"Null check\"", screen);
        Assert.Contains("[Edit Session]", screen);
        Assert.True(phone.OnUi(() => Sessions()[0].Tasks[0].Display_Color == App.app_controller.ColorProfile.Tasks));

        screen = Run("tap Back", "tap item 1");
        // A running session's time range ends in "now", and it cannot be edited.
        Assert.Contains(" - now\"", screen);
        Assert.DoesNotContain("[Edit Session]", screen);
    }

    [Fact]
    public void EditSession_ShowsTheLength_MovesAnEarlierFinishToTheNextDay_AsksOnBack_AndSaves()
    {
        Open(Two());
        // Newest first, item 1 is the morning session.
        string screen = Run("tap item 1", "tap Edit Session");
        // The trailing space is part of the length text when hours or minutes are shown.
        Assert.Contains("\"This Session ran for 2hrs 30mins \"", screen);
        Assert.Contains("\"Session Started On\": 2024-03-12", screen);
        // The Finished note only appears when the end falls on a later day than the start.
        Assert.DoesNotContain("Finished (Date)", screen);
        // 9:00 to 10:01 is 61 minutes, shown with singular units as "1hr 1min".
        Assert.Contains("\"This Session ran for 1hr 1min \"", Run("time EndTime_Picker 10:01"));
        // An end equal to the start gives zero length, shown as "Less than a minute".
        Assert.Contains("\"This Session ran for Less than a minute\"", Run("time EndTime_Picker 9:00"));

        // An end of 1:30, earlier than a 22:15 start, is taken as the next day: 3 h 15 min.
        screen = Run("time StartTime_Picker 22:15", "time EndTime_Picker 1:30");
        Assert.Contains("\"This Session ran for 3hrs 15mins \"", screen);
        // The start is Mar 12, so the finish becomes Mar 13.
        Assert.Contains("\"Finished (Date) will be set to Mar 13, 2024\"", screen);
        // Moving the start to Mar 11 moves the finish to the day after, Mar 12.
        Assert.Contains("will be set to Mar 12, 2024", Run("date StartDate_Picker 2024-03-11"));

        // The system back also prompts when there are changes.
        Assert.Contains("*** Alert: \"Unsaved Changes\"", Run("back"));
        Assert.Contains("=== EditSessionPage", Run("answer No"));
        screen = Run("tap Save and Close");
        Assert.Matches("\"Mar 11, 2024\"\\s+#SessionDate_Label\\s+\"10:15 PM - 1:30 AM\"", screen);
        SessionModel s = Sessions().Single(x => x.Id == "2_session");
        // The saved times are Mar 11 22:15 and Mar 12 01:30, matching the picked dates and times.
        Assert.Equal((new DateTime(2024, 3, 11, 22, 15, 0), new DateTime(2024, 3, 12, 1, 30, 0)), (s.ClockIn.Value, s.ClockOut.Value));
        // The device file holds the same ClockOut as memory.
        Assert.Equal(s.ClockOut, Saved().Single(x => x.Id == "2_session").ClockOut);

        // opened again it keeps the offset; Back without changes just leaves
        screen = Run("tap Edit Session");
        Assert.Contains("will be set to Mar 12, 2024", screen);
        Assert.Contains("=== ViewSessionPage", Run("tap Back"));
    }

    [Fact]
    public void DeleteSession_AfterConfirming_IsRemovedAndSaved_AndGoneFromTheProjectPage()
    {
        Open(Two());
        Run("tap item 1", "tap Edit Session", "tap Delete Session");
        // Declining keeps the edit page and both sessions.
        Assert.Contains("=== EditSessionPage", Run("answer No"));
        Assert.Equal(2, Sessions().Count);

        Run("tap Delete Session");
        string screen = Run("answer Yes");
        // Only one card is left on the project page, and the morning date is gone.
        Assert.Matches("=== ViewProjectPage[\\s\\S]*List \\(1 items", screen);
        Assert.DoesNotContain("Mar 12, 2024", screen);
        // The overnight session is the one left in the device file.
        Assert.Equal("1_session", Assert.Single(Saved()).Id);
        Assert.Single(Sessions());
    }

    [Fact]
    public void NewTask_NeedsAName_IsAddedSavedAndCounted_AndShownBackOnTheSession()
    {
        Open(Two());
        // Create with an empty name stays on the task form.
        string screen = Run("tap item 1", "tap New Task", "tap Create Task");
        Assert.Contains("=== NewTaskPage", screen);
        Assert.Contains("\"Minimum 1 characters\"", screen);

        // Reads AdController's private ad_actions counter by reflection, both before and after
        // creating the task.
        var actions = typeof(DevSesh.Controllers.AdController).GetField("ad_actions", BindingFlags.Instance | BindingFlags.NonPublic);
        int before = phone.OnUi(() => (int)actions.GetValue(App.ad_controller));
        screen = Run("type Task Name Write tests", "type Description (Optional) Session jobs", "tap Create Task");
        Assert.Matches("=== ViewSessionPage[\\s\\S]*- item 1\\s+Entry[^\\n]*\\s+\"Write tests\"\\s+\"Session jobs\"", screen);
        TaskModel t = Assert.Single(Sessions().Single(x => x.Id == "2_session").Tasks);
        // The task Id must be digits followed by "_task".
        Assert.Equal(("Write tests", "Session jobs", true), (t.Name, t.Description, Regex.IsMatch(t.Id, "^\\d+_task$")));
        Assert.Equal("Write tests", Saved().Single(x => x.Id == "2_session").Tasks.Single().Name);
        // Creating a task counts exactly one ad action.
        Assert.Equal(before + 1, phone.OnUi(() => (int)actions.GetValue(App.ad_controller)));

        // Back on the project page, the morning session's task count is now 1.
        Assert.Matches("item 1\\s+\"Mar 12, 2024\"\\s+\"9:00 AM - 11:30 AM\"\\s+\"1\"", Run("tap Back"));
    }

    [Fact]
    public void EditTask_OpensFilledIn_AsksOnBack_SavesTheChange_AndDeletesAfterConfirming()
    {
        Open(Two());
        // Item 2 is the overnight session (newest first), and its item 1 is the existing task,
        // which opens the edit form.
        string screen = Run("tap item 2", "tap item 1");
        Assert.Contains("\"Edit Task\"", screen);
        Assert.Matches("\"Task Name\": Fix login [\\s\\S]*\"Description \\(Optional\\)\": Null check", screen);

        // Changing the name and then using the system back prompts.
        Assert.Contains("*** Alert: \"Unsaved Changes\"", Run("type Task Name Fix login bug", "back"));
        screen = Run("answer No", "tap Save and Close");
        Assert.Matches("=== ViewSessionPage[\\s\\S]*\"Fix login bug\"\\s+\"Null check\"", screen);
        // Saved()[0] is the overnight session, since the device file keeps the order the sessions
        // were saved in.
        Assert.Equal("Fix login bug", Saved()[0].Tasks.Single().Name);

        Run("tap item 1", "tap Delete Task");
        // Declining keeps the task form, which is the NewTaskPage reused.
        Assert.Contains("=== NewTaskPage", Run("answer No"));
        Run("tap Delete Task");
        screen = Run("answer Yes");
        Assert.Contains("\"No tasks yet\"", screen);
        // Both memory and the device file lose the task.
        Assert.Empty(Sessions()[0].Tasks);
        Assert.Empty(Saved()[0].Tasks);
    }
}
