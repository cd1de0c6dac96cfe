/*
 * Image control that takes its picture from a bindable Base64 string. Each change to Base64Source
 * decodes the new string and replaces the image Source with a stream-backed source over the
 * decoded bytes.
 */
namespace DevSesh.Custom_Controls;

public class Image_Base64 : Image
{
    public static readonly BindableProperty Base64SourceProperty = BindableProperty.Create(nameof(Base64Source), typeof(string), typeof(Image_Base64), string.Empty, BindingMode.OneWay, propertyChanged: OnBase64SourceChanged);
    public string Base64Source
    {
        get => (string)GetValue(Base64SourceProperty);

        set => SetValue(Base64SourceProperty, value);
    }
    private static void OnBase64SourceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // A null value or text that is not valid Base64 throws inside the try, and the catch
        // leaves the previous Source unchanged.
        try
        {
            // The string is decoded once and every factory call gets a new stream over the bytes.
            byte[] image_bytes = Convert.FromBase64String((string)newValue);
            ((Image)bindable).Source = ImageSource.FromStream(() => { return new System.IO.MemoryStream(image_bytes); });
        }
        catch { }
    }
}
