/*
 * Holds one decimal amount together with the currency string it is expressed in.
 */
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Being a record, two totals with equal currency and amount compare equal.
/// </summary>
public sealed record InvoiceDraftCurrencyTotal(string Currency, decimal Amount);
