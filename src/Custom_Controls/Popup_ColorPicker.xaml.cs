/*
 * Popup for editing one of three theme colors (Projects, Sessions, Tasks) with red, green and blue
 * sliders. The section constructor loads that section's current color from the app controller into
 * the preview box, the labels and the sliders. Every slider change repaints the preview and
 * updates the byte labels. Apply turns the slider values into a hex string, saves it under the
 * section's key, starts a background sync and closes the popup. Cancel only closes. Both paths
 * close with a null result.
 */
namespace DevSesh.Custom_Controls;

#region Using
using CommunityToolkit.Maui.Views;
#endregion

public partial class Popup_ColorPicker : Popup
{
    /// <summary>
    /// Set only by the section constructor; after the parameterless constructor it stays null, so
    /// Apply matches no case and saves nothing.
    /// </summary>
    private string _section;

	public Popup_ColorPicker()
	{
        this.InitializeComponent();
        // Stretches the layout to the display width in device-independent units.
        Layout_Grid.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
    }

    public Popup_ColorPicker(string section)
    {
        this.InitializeComponent();
        Layout_Grid.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;

        ColorBox_Label.Text = section;
        _section = section;

        Color selection = Colors.HotPink; // if all else fails, at least you'll know something is wrong
        // Any section name other than the three cases keeps the fallback color.
        switch (section)
        {
            case "Projects":
                selection = App.app_controller.ColorProfile.Projects;
                break;
            case "Sessions":
                selection = App.app_controller.ColorProfile.Sessions;
                break;
            case "Tasks":
                selection = App.app_controller.ColorProfile.Tasks;
                break;
        }
        ColorBox_Border.BackgroundColor = selection;
        ColorBox_Border.BackgroundColor.ToRgb(out byte r, out byte g, out byte b);

        RedValue_Label.Text = r.ToString();
        // Sliders run from 0 to 1, so each byte is scaled down: 128 becomes about 0.502. Setting a
        // slider raises its ValueChanged handler, which rereads all three sliders and repaints the
        // preview.
        RedValue_Slider.Value = r / 255d;
        GreenValue_Label.Text = g.ToString();
        GreenValue_Slider.Value = g / 255d;
        BlueValue_Label.Text = b.ToString();
        BlueValue_Slider.Value = b / 255d;
    }

    private void ColorChange()
    {
        float r = (float)RedValue_Slider.Value;
        float g = (float)GreenValue_Slider.Value;
        float b = (float)BlueValue_Slider.Value;
        // The labels show the rounded byte: a slider at 0.5 gives 127.5, which rounds to 128.
        RedValue_Label.Text = MathF.Round(255 * r).ToString();
        GreenValue_Label.Text = MathF.Round(255 * g).ToString();
        BlueValue_Label.Text = MathF.Round(255 * b).ToString();

        // The preview uses the raw 0-1 floats, so it is not rounded to bytes.
        Color new_color = new Color(r, g, b);
        ColorBox_Border.Background = new_color;
    }

    private void ClosePopup()
    {
        Close(null);
    }

    private void ApplyColor()
    {
        // Hex string without alpha, built from the slider values as they stand when Apply is
        // pressed, rounded to the bytes the labels show (ToArgbHex alone truncates: 0.5 gave 7F, not 80).
        string result = Color.FromRgb((int)MathF.Round(255 * (float)RedValue_Slider.Value), (int)MathF.Round(255 * (float)GreenValue_Slider.Value), (int)MathF.Round(255 * (float)BlueValue_Slider.Value)).ToArgbHex(false);
        switch (_section)
        {
            case "Projects":
                App.app_controller.SaveAppColor("color_projects", result);
                break;
            case "Sessions":
                App.app_controller.SaveAppColor("color_sessions", result);
                break;
            case "Tasks":
                App.app_controller.SaveAppColor("color_tasks", result);
                break;
        }

        // The sync runs on the thread pool and is not awaited, so the popup closes without waiting
        // for it.
        Task.Run(() => { return App.account_controller.SyncData(); });

        Close(null);
    }

    #region Events

    private void RedValue_Slider_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        ColorChange();
    }

    private void GreenValue_Slider_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        ColorChange();
    }

    private void BlueValue_Slider_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        ColorChange();
    }

    private void Cancel_Button_Clicked(object sender, EventArgs e)
    {
        ClosePopup();
    }

    private void Apply_Button_Clicked(object sender, EventArgs e)
    {
        ApplyColor();
    }
    #endregion
}
