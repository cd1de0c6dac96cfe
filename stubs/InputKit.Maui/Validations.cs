// Stand-in for the InputKit.Maui package, which NuGet does not serve here: the validations the fields run.
namespace InputKit.Shared.Validations;

// A rule a field's value must pass; Message is shown when it fails
public interface IValidation
{
    string Message { get; }
    bool Validate(object value);
}

// Passes when the value's text holds at least MinLength characters (null counts as none)
public class MinLengthValidation : IValidation
{
    #region Properties
    private string message;
    public int MinLength { get; set; }
    public string Message { get => message ?? $"Minimum {MinLength} characters"; set => message = value; }
    #endregion

    #region Methods
    public bool Validate(object value) => (value?.ToString() ?? string.Empty).Length >= MinLength;
    #endregion
}

// Passes when the value's text matches Pattern (null counts as empty text)
public class RegexValidation : IValidation
{
    #region Properties
    public string Pattern { get; set; }
    public string Message { get; set; } = "Invalid format";
    #endregion

    #region Methods
    public bool Validate(object value) => System.Text.RegularExpressions.Regex.IsMatch(value?.ToString() ?? string.Empty, Pattern);
    #endregion
}
