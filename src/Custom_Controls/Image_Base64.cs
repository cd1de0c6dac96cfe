namespace DevSesh.Custom_Controls;

public class Image_Base64 : Image
{
    public static readonly BindableProperty Base64SourceProperty = BindableProperty.Create(nameof(Base64Source), typeof(string), typeof(Image_Base64), string.Empty, BindingMode.OneWay, propertyChanged: OnBase64SourceChanged);
    public string Base64Source
    {
        get => (string)GetValue(Base64SourceProperty);

        set => SetValue(Base64SourceProperty, value);
    }
    /// <summary>
    /// Bad or null input throws inside the try and is swallowed, leaving the previous image in
    /// place.
    /// </summary>
    private static void OnBase64SourceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        try
        {
            // The stream is decoded once and the same instance is returned on every factory call.
            System.IO.MemoryStream stream = new System.IO.MemoryStream(Convert.FromBase64String((string)newValue));
            ((Image)bindable).Source = ImageSource.FromStream(() => { return stream; });
        }
        catch { }
    }
}
