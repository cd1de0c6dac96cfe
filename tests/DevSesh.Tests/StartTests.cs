// DevSesh starts on the phone stand-in.
using Xunit;

namespace DevSesh.Tests;

public class StartTests : PhoneTest
{
    [Fact]
    public void FirstStart_ShowsTheSignInPopup_AndAGuestReachesTheDashboard()
    {
        // Start returns the rendered screen as text, so a first start shows the login page with
        // its sign-in popup layered over it.
        string screen = Start();
        Assert.Contains("=== LoginPage", screen);
        Assert.Contains("--- popup Popup_LoginPage", screen);
        AssertPopupFitsTheScreen("Layout_Grid");

        // Continuing as a guest closes the popup, so no line of the dashboard screen may mention a
        // popup.
        screen = Run("tap Continue as Guest");
        Assert.Contains("=== DashboardPage", screen);
        Assert.DoesNotContain("popup", screen);
    }
}
