/*
 * Validation rule that passes only when the input is a string exactly equal to MatchPhrase,
 * compared ordinally and case-sensitively; null or any other type fails.
 */
namespace DevSesh.Custom_Controls;

#region Using
using InputKit.Shared.Validations;
#endregion

public class DeleteAccountMatchValidation : IValidation
{
    #region Properties
    public string MatchPhrase { get; set; } = string.Empty;
    #endregion

    public string Message
    {
        get
        {
            return "Entry does not match";
        }
    }

    #region Methods
    public bool Validate(object value)
    {
        if (value is string text_input)
            return text_input == MatchPhrase;

        return false;
    }
    #endregion
}
