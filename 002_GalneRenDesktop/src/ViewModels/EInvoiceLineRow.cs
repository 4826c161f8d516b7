/*
 * Immutable row holding one line's name, quantity, price and amount as text.
 */
namespace GalneRen.Desktop.ViewModels;
/// <summary>
/// Record equality compares all four strings, so identical rows are equal.
/// </summary>
public sealed record EInvoiceLineRow(
    string Name,
    string QuantityText,
    string PriceText,
    string AmountText);
