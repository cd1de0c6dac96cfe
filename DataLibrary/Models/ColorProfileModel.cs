/*
 * Three colours, filled by AppController.LoadAppColors, for projects, sessions and tasks.
 */
namespace DataLibrary.Models;

public class ColorProfileModel
{
    #region Properties
    public Color Projects { get; set; }
    public Color Sessions { get; set; }
    public Color Tasks { get; set; }
    #endregion
}
