namespace DevSesh.Custom_Controls;

#region Using
using CommunityToolkit.Maui.Views;
#endregion

/// <summary>
/// Shows the loading overlay while work runs; the caller closes it when done.
/// </summary>
public partial class Popup_LoadingPage : Popup
{
    public Popup_LoadingPage()
    {
        InitializeComponent();
    }
}
