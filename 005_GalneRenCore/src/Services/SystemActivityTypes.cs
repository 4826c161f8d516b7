/*
 * Supplies the built-in activity type catalog of twenty entries. Each has a stable English key, a
 * German display name, an activity scope and a default-billable flag.
 */
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

public static class SystemActivityTypes
{
    /// <summary>
    /// Only personal client contact, phone client contact and the help plan meeting default to
    /// billable. The scopes split the list into case-related entries such as missed visits and
    /// documentation, cross-case ones such as team meetings, supervision and training, and Either
    /// for travel, waiting, preparation, post-processing and case consultations.
    /// </summary>
    public static IReadOnlyList<(string Key, string Name, ActivityScope Scope, bool IsDefaultBillable)> German { get; } =
    [
        ("client-contact-personal", "Klientenkontakt – persönlich", ActivityScope.CaseRelated, true),
        ("client-contact-phone", "Klientenkontakt – telefonisch", ActivityScope.CaseRelated, true),
        ("help-plan-meeting", "Hilfeplangespräch", ActivityScope.CaseRelated, true),
        ("client-related-contact-agreed", "Kontakt für Klienten – im Hilfeplan verabredet", ActivityScope.CaseRelated, false),
        ("client-related-contact-not-agreed", "Kontakt für Klienten – nicht im Hilfeplan verabredet", ActivityScope.CaseRelated, false),
        ("travel-time", "Fahrtzeit", ActivityScope.Either, false),
        ("missed-visit", "Fehlbesuch", ActivityScope.CaseRelated, false),
        ("case-consultation-team", "Fallbesprechung – Teambesprechung", ActivityScope.Either, false),
        ("case-consultation-individual", "Fallbesprechung – Einzelberatung", ActivityScope.Either, false),
        ("team-meeting", "Teamsitzung", ActivityScope.CrossCase, false),
        ("supervision", "Supervision", ActivityScope.CrossCase, false),
        ("training", "Fortbildung", ActivityScope.CrossCase, false),
        ("professional-working-group", "Facharbeitskreis / Konzeptarbeit", ActivityScope.CrossCase, false),
        ("preparation", "Rüstzeit / Organisation / Vorbereitung", ActivityScope.Either, false),
        ("post-processing", "Nachbereitung", ActivityScope.Either, false),
        ("documentation", "Dokumentation", ActivityScope.CaseRelated, false),
        ("waiting-time", "Wartezeit / Überbrückungszeit", ActivityScope.Either, false),
        ("cross-case-other", "Sonstige fallübergreifende Tätigkeit", ActivityScope.CrossCase, false),
        ("community-work", "Sozialraumarbeit", ActivityScope.CrossCase, false),
        ("underutilization", "Fehlende Auslastung", ActivityScope.CrossCase, false)
    ];
}
