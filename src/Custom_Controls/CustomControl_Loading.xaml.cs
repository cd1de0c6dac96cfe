/*
 * Loading overlay view whose code-behind only loads its XAML; the tap handler does nothing.
 */
namespace DevSesh.Custom_Controls;
public partial class CustomControl_Loading : ContentView
{
    public CustomControl_Loading()
    {
        InitializeComponent();
    }

    private void TapBlocker_Tapped(object sender, TappedEventArgs e)
    {
    }
}
