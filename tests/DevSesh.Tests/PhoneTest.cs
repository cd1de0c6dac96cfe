// Base of the tests: each test starts DevSesh on the phone stand-in with a fresh device folder
// and a fresh Firebase stand-in folder, and drives it with the same commands a user types.
using DevSesh.Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DevSesh.Tests;

public abstract class PhoneTest : IDisposable
{
    #region Properties
    protected readonly string root = Path.Combine(Path.GetTempPath(), "devsesh-tests", Guid.NewGuid().ToString("N"));
    protected DeviceHost phone;
    #endregion

    protected PhoneTest()
    {
        Environment.SetEnvironmentVariable("DEVSESH_FIREBASE_DIR", Path.Combine(root, "firebase"));
        Plugin.InAppBilling.CrossInAppBilling.ClearOwnedProductsForTest();
    }

    #region Methods
    // Starts (or restarts) the phone on the given device folder, by default the test's first one.
    protected string Start(string device = "phone1")
    {
        phone?.Dispose();
        phone = DeviceHost.Start(Path.Combine(root, device));
        return phone.Screen();
    }

    protected string Run(params string[] commands)
    {
        string screen = "";
        foreach (string command in commands)
            screen = phone.Run(command);
        return screen;
    }

    // Starts a phone signed in as a guest on the Dashboard.
    protected string StartAsGuest(string device = "phone1")
    {
        Start(device);
        return Run("tap Continue as Guest");
    }

    // The top popup's named grid asks for no more than the screen's width in device-independent units
    protected void AssertPopupFitsTheScreen(string grid) => phone.OnUi(() =>
        Xunit.Assert.InRange(((VisualElement)((Element)CommunityToolkit.Maui.Views.Popup.OpenPopups.Last()).FindByName(grid)).WidthRequest,
            1, DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density));

    public void Dispose()
    {
        phone?.Dispose();
        try { Directory.Delete(root, true); } catch { }
    }
    #endregion
}
