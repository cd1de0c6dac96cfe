// Stand-in for the CommunityToolkit.Maui package, which NuGet does not serve here: keeps the tint colour (nothing renders images here).
namespace CommunityToolkit.Maui.Behaviors;

public class IconTintColorBehavior : Behavior<Image>
{
    public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(IconTintColorBehavior));
    public Color TintColor { get => (Color)GetValue(TintColorProperty); set => SetValue(TintColorProperty, value); }
}
