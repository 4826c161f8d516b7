/*
 * Holds the sixteen texts a documentation draft is labelled with. Each initializer calls
 * CoreStrings.Get when an instance is constructed, so the texts come from the resources in the
 * language current at that moment. An object initializer or a with expression replaces single
 * labels while the others keep their resource defaults.
 */
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services;

/// <summary>
/// Die Beschriftungen eines Entwurfs (Abschnittsüberschriften und Zeilenbezeichnungen). Ohne
/// Angabe gelten die Texte der Core-Ressourcen in der aktuellen Sprache.
/// </summary>
public sealed record DraftLabels
{
    /// <summary>
    /// Lookups run once per constructed instance, not once per type, so a record built before a
    /// language switch keeps the earlier texts.
    /// </summary>
    public string NoteTitle { get; init; } = CoreStrings.Get("Draft_NoteTitle");
    public string Frame { get; init; } = CoreStrings.Get("Draft_Frame");
    public string Overview { get; init; } = CoreStrings.Get("Draft_Overview");
    public string Course { get; init; } = CoreStrings.Get("Draft_Course");
    public string Assessment { get; init; } = CoreStrings.Get("Draft_Assessment");
    public string Agreements { get; init; } = CoreStrings.Get("Draft_Agreements");
    public string NextSteps { get; init; } = CoreStrings.Get("Draft_NextSteps");
    public string OpenPoints { get; init; } = CoreStrings.Get("Draft_OpenPoints");
    public string Start { get; init; } = CoreStrings.Get("Draft_Start");
    public string End { get; init; } = CoreStrings.Get("Draft_End");
    public string Duration { get; init; } = CoreStrings.Get("Draft_Duration");
    public string Location { get; init; } = CoreStrings.Get("Draft_Location");
    public string Present { get; init; } = CoreStrings.Get("Draft_Present");
    public string Until { get; init; } = CoreStrings.Get("Draft_Until");
    public string ReportedStatementPrefix { get; init; } = CoreStrings.Get("Draft_ReportedStatement");
    public string OrganisationalPrefix { get; init; } = CoreStrings.Get("Draft_Organisational");
}
