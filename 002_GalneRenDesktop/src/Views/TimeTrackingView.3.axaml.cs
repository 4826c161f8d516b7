using System;
using GalneRen.Client.Core;
using GalneRen.Core.Models;
using GalneRen.Desktop.Localization;
using GalneRen.Infrastructure;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;

namespace GalneRen.Desktop.Views;

public partial class TimeTrackingView : UserControl
{
    public TimeTrackingView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// "<h:M - h:M" aus Start/Ende; w&#228;hrend der Kind-Erfassung l&#228;uft wird das Ende mit "..." dargestellt.
    /// </summary>
    public static string ZeitspanneText(DateTime start, DateTime? ende, ChildTimerState state)
    {
        // Hours are unpadded and minutes padded to two digits, so 9:05 and 14:30 both format this
        // way.
        var startText = $"{start.Hour}:{start.Minute:00}";
        // With no end time, an idle timer shows "..." and any other state shows the current time.
        var endeText = ende.HasValue
            ? $"{ende.Value.Hour}:{ende.Value.Minute:00}"
            : state == ChildTimerState.Idle ? "..." : TimestampFormat.FormatTime(DateTime.Now);
        return $"{startText} - {endeText}";
    }

    /// <summary>
    /// Die Kind-Zelle einer Zeit-Zeile: normaler Name in dunkler Schrift (Default-TextPrimary der Zeile)
    /// f&#252;rs pausierende/ruhende Kind, grün + "(aktiv)" f&#252;rs aktuell erfasste Kind.
    /// </summary>
    public static (string Text, bool IstAktiv) KindZelle(TimeEntry eintrag, string kindName,
        ProcessingEntryList liste)
    {
        // The same flag drives both the suffix and the returned IstAktiv, so text and highlight
        // cannot disagree.
        var istAktiv = liste.IstAktiv(eintrag);
        // Trennzeichen " / ..." (inkl. ASCII "/") vor der Ausgabe auf " - " normalisieren.
        // Pfleger-only entschieden.
        var text = Formatting.RelationLabelNormalizer.Normalize(kindName);
        if (istAktiv)
            text += $" {Texts.T(Texts.TimeActiveSuffix)}";
        return (text, istAktiv);
    }

    /// <summary>
    /// Klick auf einen Eintrag der Zeiten-Liste: &#246;ffnet den Zeitraum im Arbeitsbereich zur
    /// &#196;nderung der Zeiten (ein Doppelklick vergibt keine Selektion, nur ein Einzelklick).
    /// Der Bestand bereits verbuchter Eintr&#228;ge (Lohnabrechnung, Tagesjournal) wird erst &#252;ber
    /// eine Best&#228;tigungsfrage angefasst.
    /// </summary>
    internal async void OnEntryTapped(object? sender, TappedEventArgs e)
    {
        // Only taps on a control whose DataContext is a TimeEntryRow are handled; anything else is
        // ignored.
        if (sender is not Control { DataContext: TimeEntryRow row } control) return;
        // eigenen Kind-Timer/-Erfassung nicht anfassen (lokale Zeiten, nichts zu synchronisieren)
        if (row.Eintrag.KindId == App.CurrentKindId()) return;
        // Darstellung zentral am ViewModel: fremde Kind-Wochen (KleinkindFreigabe) anzeigen und ab
        // dem fachlichen Pflegerende zeitlich einschränken (sonst null); keine Datumssuche im View.
        var vorlage = Ui.UiEvent(() => App.ViewModel?.ZeitBearbeitenVorlageFuer(row.Eintrag));
        // A null template means this entry has no edit view, so nothing opens.
        if (vorlage == null) return;
        // The confirmation runs before editing starts; declining it leaves the entry untouched.
        if (!await BestaetigeRelevanteLoeschung(new[] { row.Eintrag })) return;
        // After the await, the start is dispatched back through the UI helper.
        Ui.UiAction(() => App.ViewModel?.ZeitBearbeitenStarten(vorlage));
    }
}
