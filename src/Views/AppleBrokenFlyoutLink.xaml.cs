namespace DevSesh.Views;

/// <summary>
/// Empty page behind the shell's hidden flyout item; nothing navigates to it.
/// </summary>
public partial class AppleBrokenFlyoutLink : ContentPage
{
    public AppleBrokenFlyoutLink()
    {
        InitializeComponent();
    }
}
