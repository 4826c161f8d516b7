namespace GalneRen.Core.Domain.Export;

/// <summary>
/// Ein Eintrag des Dokumentartkatalogs: stabile Kennung, Standardempfänger zur Vorbelegung
/// und gegebenenfalls die Dokumentationskennzeichnung, aus der die Art hervorgeht.
/// </summary>
public sealed record DocumentTypeInfo(
    string Id,
    RecipientCategory DefaultRecipient,
    DocumentationType? Source = null);
