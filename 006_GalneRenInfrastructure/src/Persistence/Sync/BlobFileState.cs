/*
 * Pairs a blob key with its local state and transfer issue, and defines a message-only exception.
 */
using System;
using GalneRen.Scheduling;

namespace GalneRen.Infrastructure.Persistence.Sync;

public sealed record BlobFileState(string Key, BlobLocalState State, BlobTransferIssue Issue);

public sealed class BlobIntegrityException(string message) : Exception(message);
