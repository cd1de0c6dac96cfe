/*
 * A project and its sessions, as saved in the project list; the JsonIgnore members are for display
 * only and are not serialized. A project is in an active session while any of its sessions lacks a
 * ClockOut, and it is finished once EndDate is earlier than now.
 */
namespace DataLibrary.Models;

#region Using
using System.Text.Json.Serialization;
#endregion

public class ProjectModel
{
    #region Properties
    public string Id { get; set; }
    public string Name { get; set; }
    public string Logo { get; set; } // base64
    public string Description { get; set; }
    public decimal HourlyRate { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public List<SessionModel> Sessions { get; set; } = [];
    #endregion

    #region Display (not saved)
    [JsonIgnore]
    public Color Display_Color { get; set; }
    [JsonIgnore]
    public int Display_TopSectionHeight { get; set; }

    // a session without a clock out is still running
    [JsonIgnore]
    public bool Display_IsInActiveSession => Sessions.Any(x => x.ClockOut == null);

    // finished once the end date has passed
    [JsonIgnore]
    public bool Display_ProjectFinished => EndDate != null && EndDate.Value < DateTime.Now;
    #endregion
}
