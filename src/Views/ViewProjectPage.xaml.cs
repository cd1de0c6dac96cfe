namespace DevSesh.Views;

public partial class ViewProjectPage : ContentPage, IQueryAttributable
{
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

                DateTime? start = active_session.ClockIn;
                DateTime? now = DateTime.Now;
                TimeSpan elapsed = now.Value - start.Value;

                CurrentSessionTimeElapsed_Label.Text = ConvertTimeElapsed(elapsed) ?? "";
            }

            // Awaiting keeps the UI thread free between ticks, so labels refresh about once a
            // second.
            await Task.Delay(1000);
        }
    }
    #endregion SESSION TIMER
}
