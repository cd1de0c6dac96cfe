/*
 * Profile saved as a JSON preference; defaults: empty name, empty picture, today's start date.
 */
namespace DataLibrary.Models;

public class DeveloperModel
{
    #region Properties
    public string Name { get; set; } = string.Empty;
    public DateTime StartDate { get; set; } = DateTime.Today;
    public string ProfilePicture { get; set; } = string.Empty; // base64
    #endregion
}
