// Stand-in for the interstitials and builder call of the Plugin.MauiMTAdmob package, which NuGet does not serve here: records the ads it shows; nothing calls the network.
namespace Plugin.MauiMTAdmob;

public interface IMTAdmob
{
    void LoadInterstitial(string adId);
    bool IsInterstitialLoaded();
    void ShowInterstitial();
}

public static class CrossMauiMTAdmob
{
    static readonly List<string> interstitials_shown = new List<string>();

    public static IMTAdmob Current { get; } = new MTAdmob();

    // Ids of the interstitials shown, oldest first
    public static IReadOnlyList<string> InterstitialsShown { get { lock (interstitials_shown) return interstitials_shown.ToArray(); } }

    public static event EventHandler InterstitialShown;

    class MTAdmob : IMTAdmob
    {
        string loaded_id;

        public void LoadInterstitial(string adId) => loaded_id = string.IsNullOrEmpty(adId) ? null : adId;

        public bool IsInterstitialLoaded() => loaded_id != null;

        // A loaded interstitial shows once; without one nothing happens
        public void ShowInterstitial()
        {
            string id = Interlocked.Exchange(ref loaded_id, null);
            if (id == null) return;
            lock (interstitials_shown) interstitials_shown.Add(id);
            InterstitialShown?.Invoke(this, EventArgs.Empty);
        }
    }
}

public static class MTAdmobBuilderExtensions
{
    public static MauiAppBuilder UseMauiMTAdmob(this MauiAppBuilder builder) => builder;
}
