/*
 * A page that edits the date, start time and end time of one session in a project, or deletes that
 * session. Shell navigation passes in the session and project through ApplyQueryAttributes, which
 * calls Init to load the pickers and then set is_ready. After that, picker change events run
 * TimeChanged, which decides whether the end falls on the next day, stores this in day_offset and
 * refreshes the duration label. SaveAndClose and DeleteSession change the shared project data,
 * save it to the device, start a background sync that is not awaited, and navigate back.
 */
using DataLibrary;
using DataLibrary.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UraniumUI.Material.Controls;


namespace DevSesh.Views
{
	public partial class EditSessionPage : ContentPage, IQueryAttributable
	{
		#region Properties

		public ProjectModel Project { get; set; } = new();
		public SessionModel Session { get; set; } = new SessionModel();

		#endregion

		#region Constructors

		public EditSessionPage()
		{
			InitializeComponent();
			// Binding to the page itself lets the XAML resolve the Project and Session properties
			// directly.
			this.BindingContext = this;
		}

		#endregion

		// INIT
		private void Init()
		{
			// ClockIn and ClockOut are read through .Value, so the incoming session must have both
			// set or this throws.
			StartDate_Picker.Date = Session.ClockIn;
			StartDate_Picker.MaximumDate = DateTime.Now;
			StartTime_Picker.Time = Session.ClockIn.Value.TimeOfDay;
			EndTime_Picker.Time = Session.ClockOut.Value.TimeOfDay;
			// The flag is set last, so assigning the pickers above doesn't trigger TimeChanged or
			// StartDate_Changed, which both return early until it is true.
			is_ready = true;
		}

		// SAVE AND CLOSE
		private async void SaveAndClose()
		{
			// Each timestamp is rebuilt from the picker date plus the picked hours and minutes,
			// dropping seconds. For example, start 22:30 and end 01:15 with day_offset 1 give a
			// ClockOut of 01:15 on the next day.
			if (day_offset == 0)
			{
				Session.ClockIn = StartDate_Picker.Date.Value.AddHours(StartTime_Picker.Time.Value.Hours).AddMinutes(StartTime_Picker.Time.Value.Minutes);
				Session.ClockOut = StartDate_Picker.Date.Value.AddHours(EndTime_Picker.Time.Value.Hours).AddMinutes(EndTime_Picker.Time.Value.Minutes);
			}
			else if (day_offset == 1)
			{
				Session.ClockIn = StartDate_Picker.Date.Value.AddHours(StartTime_Picker.Time.Value.Hours).AddMinutes(StartTime_Picker.Time.Value.Minutes);
				Session.ClockOut = StartDate_Picker.Date.Value.AddDays(1).AddHours(EndTime_Picker.Time.Value.Hours).AddMinutes(EndTime_Picker.Time.Value.Minutes);
			}
			else if ( day_offset == -1)
			{
				Session.ClockIn = StartDate_Picker.Date.Value.AddDays(-1).AddHours(StartTime_Picker.Time.Value.Hours).AddMinutes(StartTime_Picker.Time.Value.Minutes);
				Session.ClockOut = StartDate_Picker.Date.Value.AddHours(EndTime_Picker.Time.Value.Hours).AddMinutes(EndTime_Picker.Time.Value.Minutes);
			}

			// The projects are saved locally first. The sync is started without awaiting it, so
			// navigation doesn't wait for the network.
			await App.app_controller.SaveProjects_ToDevice();
			_ = Task.Run(() => { return App.account_controller.SyncData(); });
			await Shell.Current.GoToAsync("..", true);
		}

		private async void DeleteSession()
		{
            if (await DisplayAlert("Delete Session", "Are you sure you want to delete this session? This action cannot be undone.", "Yes", "No"))
			{
				// The session is found by Id in the project's list rather than by reference. If no
				// match is found, nothing is removed and the page stays open.
				SessionModel session = Project.Sessions.Where(x => x.Id == Session.Id).FirstOrDefault();
				if (session != null)
				{
					Project.Sessions.Remove(session);
					await App.app_controller.SaveProjects_ToDevice();
					_ = Task.Run(() => { return App.account_controller.SyncData(); });
					// This goes back two levels, not one like saving does.
					await Shell.Current.GoToAsync("../..", true);
				}
			}
		}

		// BACK BUTTON

		private async void BackButton()
		{
            bool unsaved_changes = false;
			
			// Only year, month, day, hour and minute are compared, which is the same precision
			// SaveAndClose writes.
			if (StartDate_Picker.Date.Value.Year != Session.ClockIn.Value.Year || StartDate_Picker.Date.Value.Month != Session.ClockIn.Value.Month || StartDate_Picker.Date.Value.Day != Session.ClockIn.Value.Day) { unsaved_changes = true; }
			if (StartTime_Picker.Time.Value.Hours != Session.ClockIn.Value.Hour || StartTime_Picker.Time.Value.Minutes != Session.ClockIn.Value.Minute) { unsaved_changes = true; }
			if (EndTime_Picker.Time.Value.Hours != Session.ClockOut.Value.Hour || EndTime_Picker.Time.Value.Minutes != Session.ClockOut.Value.Minute) { unsaved_changes = true; }
				
            if (unsaved_changes)
			{
				if (await DisplayAlert("Unsaved Changes", "You have unsaved changes that will be lost. Are you sure you want to go back?", "Yes", "No"))
				{
					await Shell.Current.GoToAsync("..", true);
				}
			}
			else if (!unsaved_changes)
			{
				await Shell.Current.GoToAsync("..", true);
			}
		}

		/// <summary>
		/// Returning true cancels the default back navigation. BackButton then decides, possibly
		/// after a prompt, whether to leave.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
            BackButton();
            return true;
		}
		private void Back_Button_Clicked(object sender, EventArgs e)
		{
            BackButton();
		}
		private void SaveAndClose_Button_Clicked(object sender, EventArgs e)
		{
			SaveAndClose();
		}
		private void DeleteSession_Button_Clicked(object sender, EventArgs e)
		{
			DeleteSession();
		}

        // END TIME AND START TIME

        private bool is_ready = false;
		/// <summary>
		/// 0 means the end is on the start date and 1 means it is on the next day. Only TimeChanged
		/// sets this.
		/// </summary>
		private int day_offset = 0;
		private void TimeChanged()
		{
			if (!is_ready) { return; }

			bool end_time_after = true;
			TimeSpan start_time = StartTime_Picker.Time.Value;
			TimeSpan end_time = EndTime_Picker.Time.Value;

			// The end counts as earlier when its hour is smaller, or when the hour is the same and
			// its minutes are smaller. For example, a start of 10:45 and an end of 10:30 give an
			// offset of 1. Equal times count as "after", giving 0.
			if ( start_time.Hours > end_time.Hours) { end_time_after = false; }
			else if (start_time.Hours >= end_time.Hours && start_time.Minutes > end_time.Minutes) { end_time_after = false; }

			// If End Time is after Start Time
			if (end_time_after) 
			{ 
				day_offset = 0;
                TimeChangeIndifference_Label.Text = string.Empty;
			}

            // If End Time is before Start Time
            if (!end_time_after)
            {
                day_offset = 1;
				TimeChangeIndifference_Label.Text = "Finished (Date) will be set to " + StartDate_Picker.Date.Value.AddDays(1).ToString("MMM dd, yyyy");
            }

			UpdateSessionLength(day_offset);
        }

		private void StartDate_Changed()
		{
			if (!is_ready) { return; }
			// The next-day note is only shown, and so only refreshed, when the end falls on the
			// following day.
			if (day_offset == 0) { return; }
            TimeChangeIndifference_Label.Text = "Finished (Date) will be set to " + StartDate_Picker.Date.Value.AddDays(1).ToString("MMM dd, yyyy");
        }
		private void Time_Picker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			TimeChanged();
		}
        private void StartDate_Picker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            StartDate_Changed();
        }

        // SESSION LENGTH

        public void ApplyQueryAttributes(IDictionary<string, object> query)
		{
			if (query != null)
			{
				// The indexer throws if either the "session" or "project" key is missing.
				Session = query["session"] as SessionModel;
				Project = query["project"] as ProjectModel;
				Init();
			}
		}

		private void UpdateSessionLength(int offset)
		{
			DateTime begin = StartDate_Picker.Date.Value.AddHours(StartTime_Picker.Time.Value.Hours).AddMinutes(StartTime_Picker.Time.Value.Minutes);
			// With an offset of 1, a start of 23:00 and an end of 01:30 give ran_for = 2:30, shown
			// as "2hrs 30mins".
			DateTime finish = StartDate_Picker.Date.Value.AddDays(offset).AddHours(EndTime_Picker.Time.Value.Hours).AddMinutes(EndTime_Picker.Time.Value.Minutes);
			TimeSpan ran_for = finish - begin;

			string output = "";

			if (ran_for.Days > 0)
			{
				if (ran_for.Days == 1) { output += $"{ran_for.Days}day "; }
				else { output += $"{ran_for.Days}days "; }
			}
			if (ran_for.Hours > 0)
			{ 
				if (ran_for.Hours == 1) { output += $"{ran_for.Hours}hr "; }
				else { output += $"{ran_for.Hours}hrs "; }
			}
			if (ran_for.Minutes > 0)
			{ 
				if (ran_for.Minutes == 1) { output += $"{ran_for.Minutes}min "; }
				else { output += $"{ran_for.Minutes}mins "; }
			}
			// Only hours and minutes go into begin and finish, so seconds are always 0. When start
			// equals end, the line below adds "Less than a minute".
			if (ran_for.Days == 0 && ran_for.Hours == 0 && ran_for.Minutes == 0 && ran_for.Seconds > 0) { output += "Less than a minute"; }
			if (ran_for.Days == 0 && ran_for.Hours == 0 && ran_for.Minutes == 0 && ran_for.Seconds == 0) { output += "Less than a minute"; }

			SessionLength_Label.Text = string.IsNullOrEmpty(output) ? "" : "This Session ran for " + output;
		}
	}
}
