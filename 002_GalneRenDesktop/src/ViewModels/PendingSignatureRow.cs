/*
 * Immutable row identifying an item awaiting signature by Id, with display text.
 */
using System;

namespace GalneRen.Desktop.ViewModels;

public sealed record PendingSignatureRow(Guid Id, string Title, string Subtitle);
