/*
 * Validation rule that passes only when the input is a string exactly equal to the linked Password
 * field's current Text; null or any non-string value fails.
 */
namespace DevSesh.Custom_Controls;

#region Using
using InputKit.Shared.Validations;
using UraniumUI.Material.Controls;
#endregion

public class ConfirmPasswordMatchValidation : IValidation
{
    #region Properties
    public TextField Password { get; set; } = new();
    #endregion

    public string Message
    {
        get
        {
            return "Password does not match";
        }
    }

    #region Methods
    public bool Validate(object value)
    {
        if (value is string text_input)
            return text_input == Password.Text;

        return false;
    }
    #endregion
}
