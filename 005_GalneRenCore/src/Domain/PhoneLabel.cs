/*
 * Phone labels; WorkMobile holds 4, after Other at 3; Mobile is the default.
 */
namespace GalneRen.Core.Domain;

public enum PhoneLabel
{
    Mobile = 0,
    Private = 1,
    Work = 2,
    Other = 3,
    WorkMobile = 4
}
