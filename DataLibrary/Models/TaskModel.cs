/*
 * A task of a session; only Id, Name and Description are saved, and Darker, which SessionModel
 * also uses, derives the second display colour.
 */
namespace DataLibrary.Models;

#region Using
using System.Text.Json.Serialization;
#endregion

public class TaskModel
{
    #region Properties
    public string Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    #endregion

    #region Display (not saved)
    [JsonIgnore]
    public Color Display_Color { get; set; }
    [JsonIgnore]
    public Color Display_Color2 => Darker(Display_Color);
    [JsonIgnore]
    public string Display_Description => Description;
    #endregion

    #region Methods
    // darker shade, as Theme_*_02 is to Theme_*_01
    internal static Color Darker(Color color)
    {
        if (color == null) return null;
        // For example, RGB (1.0, 0.5, 0.25) becomes (0.8, 0.4, 0.2), and alpha is kept.
        return new Color(color.Red * 0.8f, color.Green * 0.8f, color.Blue * 0.8f, color.Alpha);
    }
    #endregion
}
