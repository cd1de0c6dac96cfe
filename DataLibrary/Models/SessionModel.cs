/*
 * A timed session and its tasks; only Id, ClockIn, ClockOut and Tasks are saved, and the display
 * strings are computed on each read. A null ClockOut means the session is still running, so both
 * strings then measure up to now; a null ClockIn gives empty strings.
 */
namespace DataLibrary.Models;

#region Using
using System.Globalization;
using System.Text.Json.Serialization;
#endregion

public class SessionModel
{
    #region Properties
    public string Id { get; set; }
    public DateTime? ClockIn { get; set; }
    public DateTime? ClockOut { get; set; }
    public List<TaskModel> Tasks { get; set; } = [];
    #endregion

    #region Display (not saved)
    [JsonIgnore]
    public Color Display_Color { get; set; }
    [JsonIgnore]
    public Color Display_Color2 => TaskModel.Darker(Display_Color);

    // e.g. "9:00 AM - 11:30 AM", or "9:00 AM - now" while running
    [JsonIgnore]
    public string Display_ClockIn_To_ClockOut_TimeOnly
    {
        get
        {
            if (ClockIn == null) return "";
            string clock_out = ClockOut == null ? "now" : ClockOut.Value.ToString("h:mm tt", CultureInfo.InvariantCulture);
            return ClockIn.Value.ToString("h:mm tt", CultureInfo.InvariantCulture) + " - " + clock_out;
        }
    }

    [JsonIgnore]
    public string Display_NumberOfTasks => Tasks.Count.ToString();

    // e.g. "2hrs 30mins", counted up to now while running
    [JsonIgnore]
    public string Display_TimeElapsed_TimeOnly
    {
        get
        {
            if (ClockIn == null) return "";
            TimeSpan elapsed = (ClockOut ?? DateTime.Now) - ClockIn.Value;
            if (elapsed < TimeSpan.Zero) elapsed = TimeSpan.Zero;
            // 2.5 hours gives TotalHours cast to 2 and Minutes 30, so "2hrs 30mins"; 26 hours 5
            // minutes gives "26hrs 5mins", because TotalHours also counts whole days.
            return $"{(int)elapsed.TotalHours}hrs {elapsed.Minutes}mins";
        }
    }
    #endregion
}
