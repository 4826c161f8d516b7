/*
 * Gender values with Unspecified at 0, the value of an unset field.
 */
namespace GalneRen.Core.Domain;

public enum PersonGender
{
    Unspecified = 0,
    Female = 1,
    Male = 2,
    Diverse = 3
}
