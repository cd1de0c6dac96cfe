// Stand-in for the UraniumUI (Material) package, which NuGet does not serve here: Grid-based fields with a title, validations and a validation message.
[assembly: XmlnsDefinition("http://schemas.enisn-projects.io/dotnet/maui/uraniumui/material", "UraniumUI.Material.Controls")]
[assembly: XmlnsDefinition("http://schemas.enisn-projects.io/dotnet/maui/uraniumui/material", "UraniumUI.Material.Resources")]

namespace UraniumUI.Material.Controls;

#region Using
using InputKit.Shared.Validations;
#endregion

// Title on top, the input in the middle, the validation message below
public abstract class InputField : Grid
{
    #region Properties
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(InputField), null, propertyChanged: (b, o, n) => ((InputField)b).Title_Label.Text = (string)n);
    /// <summary>
    /// AccentColor, BorderColor and AllowClear are only stored in this stub and change nothing on
    /// screen. In UraniumUI they colour the field's outline and title, and AllowClear shows a
    /// button that clears the input.
    /// </summary>
    public static readonly BindableProperty AccentColorProperty = BindableProperty.Create(nameof(AccentColor), typeof(Color), typeof(InputField));
    public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(InputField));
    public static readonly BindableProperty AllowClearProperty = BindableProperty.Create(nameof(AllowClear), typeof(bool), typeof(InputField), true);
    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public Color AccentColor { get => (Color)GetValue(AccentColorProperty); set => SetValue(AccentColorProperty, value); }
    public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
    public bool AllowClear { get => (bool)GetValue(AllowClearProperty); set => SetValue(AllowClearProperty, value); }

    public IList<IValidation> Validations { get; } = new List<IValidation>();
    // Runs every validation on the current value
    public bool IsValid => Validations.All(v => v.Validate(Value));
    protected abstract object Value { get; }

    private readonly Label Title_Label = new() { FontSize = 12 };
    private readonly Label Validation_Label = new() { FontSize = 12, TextColor = Colors.Red, IsVisible = false };
    #endregion

    protected InputField(View input)
    {
        RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto));
        this.Add(Title_Label, 0, 0);
        this.Add(input, 0, 1);
        this.Add(Validation_Label, 0, 2);
    }

    #region Methods
    // Shows the first failing validation's message, hides it when all pass
    public void DisplayValidation()
    {
        IValidation failing = Validations.FirstOrDefault(v => !v.Validate(Value));
        Validation_Label.Text = failing?.Message;
        Validation_Label.IsVisible = failing != null;
    }

    public void ResetValidation() => Validation_Label.IsVisible = false;
    #endregion
}

// Text and MaxLength shared by TextField (Entry) and EditorField (Editor)
public abstract class TextInputField : InputField
{
    #region Properties
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextInputField), null, BindingMode.TwoWay,
        coerceValue: (b, v) => v is string s && s.Length > ((TextInputField)b).MaxLength ? s[..((TextInputField)b).MaxLength] : v,
        propertyChanged: (b, o, n) => ((TextInputField)b).Text_Input.Text = (string)n);
    public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(TextInputField), int.MaxValue,
        propertyChanged: (b, o, n) => ((TextInputField)b).Text_Input.MaxLength = (int)n);
    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }

    private readonly InputView Text_Input;
    protected override object Value => Text;
    #endregion

    protected TextInputField(InputView input) : base(input)
    {
        Text_Input = input;
        // Typing into the inner control updates Text (cut to MaxLength)
        input.TextChanged += (s, e) => Text = e.NewTextValue;
    }
}

public class TextField : TextInputField
{
    public TextField() : this(new Entry()) { }

    // As UraniumUI's TextField does, text typed in re-checks the validations and shows or hides the message
    private TextField(Entry entry) : base(entry) => entry.TextChanged += (s, e) => { if (!string.IsNullOrEmpty(e.NewTextValue)) DisplayValidation(); };
}

public class EditorField : TextInputField
{
    public EditorField() : base(new Editor()) { }
}

public class DatePickerField : InputField
{
    #region Properties
    public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(DatePickerField), null, BindingMode.TwoWay,
        coerceValue: (b, v) => ((DatePickerField)b).Clamp((DateTime?)v),
        propertyChanged: (b, o, n) => ((DatePickerField)b).Date_Picker.Date = (DateTime?)n);
    public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create(nameof(MaximumDate), typeof(DateTime), typeof(DatePickerField), new DateTime(2100, 12, 31),
        propertyChanged: (b, o, n) => ((DatePickerField)b).Limits_Changed());
    public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(DatePickerField), new DateTime(1900, 1, 1),
        propertyChanged: (b, o, n) => ((DatePickerField)b).Limits_Changed());
    public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
    public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
    public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }

    private readonly DatePicker Date_Picker;
    protected override object Value => Date;
    #endregion

    public DatePickerField() : this(new DatePicker { Date = null }) { }

    private DatePickerField(DatePicker picker) : base(picker)
    {
        Date_Picker = picker;
        picker.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(DatePicker.Date)) Date = picker.Date; };
    }

    #region Methods
    // A picked date has no time of day and stays within the limits
    private DateTime? Clamp(DateTime? value)
    {
        if (value is not DateTime date) return null;
        if (date.Date < MinimumDate.Date) return MinimumDate.Date;
        return date.Date > MaximumDate.Date ? MaximumDate.Date : date.Date;
    }

    private void Limits_Changed()
    {
        Date_Picker.MinimumDate = MinimumDate;
        Date_Picker.MaximumDate = MaximumDate;
        CoerceValue(DateProperty);
    }
    #endregion
}

public class TimePickerField : InputField
{
    #region Properties
    public static readonly BindableProperty TimeProperty = BindableProperty.Create(nameof(Time), typeof(TimeSpan?), typeof(TimePickerField), null, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((TimePickerField)b).Time_Picker.Time = (TimeSpan?)n);
    public TimeSpan? Time { get => (TimeSpan?)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }

    private readonly TimePicker Time_Picker;
    protected override object Value => Time;
    #endregion

    public TimePickerField() : this(new TimePicker { Time = null }) { }

    private TimePickerField(TimePicker picker) : base(picker)
    {
        Time_Picker = picker;
        picker.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(TimePicker.Time)) Time = picker.Time; };
    }
}
