// Stand-in for the banner view of the Plugin.MauiMTAdmob package, which NuGet does not serve here: shows the ad id as text; nothing calls the network.
namespace Plugin.MauiMTAdmob.Controls;

public class MTAdView : ContentView
{
    public static readonly BindableProperty AdsIdProperty = BindableProperty.Create(nameof(AdsId), typeof(string), typeof(MTAdView), null,
        propertyChanged: (bindable, old_value, new_value) => ((MTAdView)bindable).AdBanner_Label.Text = $"[Ad banner: {new_value}]");

    public string AdsId
    {
        get => (string)GetValue(AdsIdProperty);
        set => SetValue(AdsIdProperty, value);
    }

    // The banner as the screen prints it
    readonly Label AdBanner_Label = new Label { Text = "[Ad banner: ]" };

    public MTAdView()
    {
        Content = AdBanner_Label;
    }
}
