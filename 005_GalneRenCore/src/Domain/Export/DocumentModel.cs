/*
 * Holds everything needed to render one export document: type, title, status, dates, branding,
 * metadata, sections of content blocks, signatures, form values, identification and archive
 * subject. CloneForRender builds a new model whose section lists, signature list, form-value
 * dictionary and branding object are its own, so render-time edits to those containers leave the
 * source model unchanged.
 */
namespace GalneRen.Core.Domain.Export;

using System;
using System.Collections.Generic;

public sealed class DocumentModel
{
    public required string DocumentTypeId { get; init; }
    public required string Title { get; set; }
    /// <summary>
    /// Status defaults to Final; nothing here ties IsProvisional or Watermark to Status, so each
    /// must be set on its own.
    /// </summary>
    public DocumentStatusLevel Status { get; set; } = DocumentStatusLevel.Final;
    public bool IsProvisional { get; set; }
    public WatermarkKind Watermark { get; set; }
    public DateOnly Date { get; set; }
    public DateOnly? PeriodFrom { get; set; }
    public DateOnly? PeriodTo { get; set; }
    public string Language { get; set; } = "de";
    public bool ShowCoverPage { get; set; }
    public DocumentBranding? Branding { get; set; }

    public DocumentMetadata Metadata { get; set; } = new();

    /// <summary>Typed domain payload, ignored by other document types.</summary>
    public object? Data { get; set; }
    public List<DocumentSection> Sections { get; } = new();
    public List<SignatureField> Signatures { get; } = new();
    /// <summary>
    /// Keys are compared ordinally, so "Name" and "name" are separate entries.
    /// </summary>
    public Dictionary<string, string> FormFieldValues { get; } = new(StringComparer.Ordinal);
    public string? EditedText { get; set; }

    /// <summary>Verifiable export identity.</summary>
    public DocumentIdentification? Identification { get; set; }

    /// <summary>Export-side archive subject.</summary>
    public ArchiveSubject? ArchiveSubject { get; set; }

    /// <summary>Fresh copy for rendering; sections, signatures, form values and branding are copied.</summary>
    public DocumentModel CloneForRender()
    {
        // Metadata, Data, Identification and ArchiveSubject are assigned by reference, so the copy
        // and the source share those objects.
        DocumentModel copy = new()
        {
            DocumentTypeId = this.DocumentTypeId,
            Title = this.Title,
            Status = this.Status,
            IsProvisional = this.IsProvisional,
            Watermark = this.Watermark,
            Date = this.Date,
            PeriodFrom = this.PeriodFrom,
            PeriodTo = this.PeriodTo,
            Language = this.Language,
            ShowCoverPage = this.ShowCoverPage,
            Metadata = this.Metadata,
            Data = this.Data,
            EditedText = this.EditedText,
            Identification = this.Identification,
            ArchiveSubject = this.ArchiveSubject
        };
        copy.Branding = this.Branding is null
            ? null
            : new DocumentBranding
            {
                OrganizationName = this.Branding.OrganizationName,
                Address = this.Branding.Address,
                Contact = this.Branding.Contact,
                LogoPng = this.Branding.LogoPng,
                FooterNote = this.Branding.FooterNote
            };
        // Each section gets a new DocumentSection and Blocks list, so adding or removing blocks in
        // the copy leaves the source alone; the block instances themselves are shared.
        foreach (DocumentSection section in this.Sections)
        {
            DocumentSection sectionCopy = new(section.Heading);
            sectionCopy.Blocks.AddRange(section.Blocks);
            copy.Sections.Add(sectionCopy);
        }
        // New list, same SignatureField instances.
        copy.Signatures.AddRange(this.Signatures);
        foreach (KeyValuePair<string, string> field in this.FormFieldValues)
        {
            // The copy's dictionary uses the same ordinal comparer, and the source keys are
            // already unique under it, so no entry overwrites another.
            copy.FormFieldValues[field.Key] = field.Value;
        }
        return copy;
    }
}

public sealed class DocumentSection
{
    public DocumentSection(string heading)
    {
        this.Heading = heading;
    }

    public string Heading { get; set; }
    public List<DocumentBlock> Blocks { get; } = new();
}

public abstract record DocumentBlock;
public sealed record ParagraphBlock(string Text, bool Emphasis = false) : DocumentBlock;
public sealed record BulletListBlock(IReadOnlyList<string> Items) : DocumentBlock;
