/*
 * Role of a document signer; Practitioner is 0 and so the default.
 */
namespace GalneRen.Core.Domain.Export;

public enum DocumentSignerRole
{
    Practitioner = 0,
    Guardian = 1,
    Other = 2
}
