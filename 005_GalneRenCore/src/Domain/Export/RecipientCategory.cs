/*
 * Export recipient categories, fixed 0 to 6; YouthWelfareOffice is the default.
 */
namespace GalneRen.Core.Domain.Export;

public enum RecipientCategory
{
    YouthWelfareOffice = 0,
    Family = 1,
    Internal = 2,
    Billing = 3,
    NetworkPartner = 4,
    CaseHandover = 5,
    Supervision = 6
}
