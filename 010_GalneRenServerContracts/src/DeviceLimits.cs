using System;

namespace GalneRen.Server.Contracts;

/// <summary>Obergrenzen für Geräte je Arbeitsplatz. Gemeinsam verwendete Konstanten,
/// damit Server und Client keine Literalwerte duplizieren müssen.</summary>
public static class DeviceLimits
{
    /// <summary>Vorgabe: drei parallele Geräte pro Arbeitsplatz.</summary>
    public const int DefaultMaxDevicesPerSeat = 3;
    /// <summary>
    /// The lower bound means a configured value of zero or below still permits one device.
    /// </summary>
    public const int MinMaxDevicesPerSeat = 1;
    /// <summary>Obergrenze; größere konfigurierte Werte werden auf sie begrenzt.</summary>
    public const int MaxMaxDevicesPerSeat = 10;

    /// <summary>Effektives Limit je Arbeitsplatz: Vorgabe bzw. auf
    /// 1..<see cref="MaxMaxDevicesPerSeat"/> begrenztes Konfigurationsergebnis.</summary>
    public static int Effective(int? configuredMaxDevicesPerSeat)
        => Math.Clamp(configuredMaxDevicesPerSeat ?? DefaultMaxDevicesPerSeat,
            MinMaxDevicesPerSeat, MaxMaxDevicesPerSeat);
}
