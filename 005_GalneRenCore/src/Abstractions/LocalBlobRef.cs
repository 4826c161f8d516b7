/*
 * Names one local file by its kind and file name, with record value equality.
 */
namespace GalneRen.Core.Abstractions;

public sealed record LocalBlobRef(LocalBlobKind Kind, string FileName);
