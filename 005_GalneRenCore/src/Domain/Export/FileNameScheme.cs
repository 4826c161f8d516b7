/*
 * File naming schemes for exports; PrivacyFriendly at 0 is the default.
 */
namespace GalneRen.Core.Domain.Export;

public enum FileNameScheme
{
    PrivacyFriendly = 0,
    CaseAlias = 1,
    ProviderTemplate = 2
}
