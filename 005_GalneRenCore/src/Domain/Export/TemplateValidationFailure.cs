/*
 * Template validation results; None at 0 means no failure and is the default.
 */
namespace GalneRen.Core.Domain.Export;

public enum TemplateValidationFailure
{
    None = 0,
    Unreadable = 1,
    Macros = 2,
    ActiveContent = 3,
    NoFormFields = 4,
    PasswordProtected = 5
}
