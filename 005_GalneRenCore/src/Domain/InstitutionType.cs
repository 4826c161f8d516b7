/*
 * Institution categories 0 to 4; CostBearer at 0 is the default.
 */
namespace GalneRen.Core.Domain;

public enum InstitutionType
{
    CostBearer = 0,
    ServiceProvider = 1,
    NetworkPartner = 2,
    YouthWelfareOffice = 3,
    Other = 4
}
