/*
 * Draws a case roadmap as a timeline chart. The placement of everything comes from RoadmapLayout,
 * which is recomputed from the current width on every render, so the control itself keeps no
 * layout state. Render draws the layers in a fixed order (bars, goals with their connectors,
 * checkpoints, axis, then the today line), and each later layer paints over the earlier ones.
 * Colours come from theme resources where they exist, with built-in light and dark fallbacks.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using GalneRen.Core.Services.Reporting;

namespace GalneRen.Desktop.Controls;

/// <summary>Avalonia renderer for the deterministic roadmap layout.</summary>
public sealed class RoadmapControl : Control
{
    public static readonly StyledProperty<CaseRoadmap?> RoadmapProperty =
        AvaloniaProperty.Register<RoadmapControl, CaseRoadmap?>(nameof(Roadmap));
    private static readonly global::Avalonia.Media.Typeface Face = new(FontFamily.Default);
    private static readonly global::Avalonia.Media.Typeface BoldFace = new(FontFamily.Default, weight: global::Avalonia.Media.FontWeight.SemiBold);
    /// <summary>
    /// Roadmap changes must trigger both calls: the layout depends on the roadmap, and
    /// MeasureOverride asks the roadmap for its height.
    /// </summary>
    static RoadmapControl() { AffectsRender<RoadmapControl>(RoadmapProperty); AffectsMeasure<RoadmapControl>(RoadmapProperty); }
    /// <summary>
    /// The layout is recomputed from Bounds.Width inside Render, so a resize that does not change
    /// Roadmap would otherwise leave a stale drawing.
    /// </summary>
    public RoadmapControl() => SizeChanged += (_, _) => InvalidateVisual();
    public CaseRoadmap? Roadmap { get => GetValue(RoadmapProperty); set => SetValue(RoadmapProperty, value); }
    /// <summary>
    /// Returns null when there is no roadmap or the width is not positive, for example before the
    /// first arrange pass; Render then draws nothing but the base.
    /// </summary>
    public RoadmapLayoutResult? ComputeLayout(double width) =>
        Roadmap is { } roadmap && width > 0 ? RoadmapLayout.Compute(roadmap, width) : null;
    /// <summary>
    /// Fills whatever finite width is offered and falls back to 640 inside an unconstrained parent.
    /// The height comes from the roadmap, or is zero when there is none.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize) =>
        new(double.IsFinite(availableSize.Width) ? availableSize.Width : 640,
            Roadmap is { } roadmap ? RoadmapLayout.PreferredHeight(roadmap) : 0);
    public override void Render(DrawingContext context)
    {
        base.Render(context);
        if (ComputeLayout(Bounds.Width) is not { } layout) { return; }
        var dark = ActualThemeVariant == Avalonia.Styling.ThemeVariant.Dark;
        var text = Brush("TextPrimary", dark ? "#F1F2F4" : "#1A1B1E");
        var muted = Brush("TextMuted", dark ? "#9AA0A8" : "#6A6F76");
        var hairline = Brush("Hairline", dark ? "#303338" : "#E2E4E8");
        var fill = new SolidColorBrush(Color.Parse("#3BB6BC"), .45);
        var closed = new SolidColorBrush(Color.Parse("#0E4D52"));
        var today = new SolidColorBrush(Color.Parse("#D9534F"));

        DrawBars(context, layout, fill, closed, hairline, muted);
        DrawGoals(context, layout, text, muted);
        DrawCheckpoints(context, layout, text, dark);
        DrawAxis(context, layout, hairline, muted, text);
        // The today marker is drawn last, so it stays visible over bars, goals and the axis line.
        context.DrawLine(new Pen(today, 1.5), new Point(layout.TodayX, 6), new Point(layout.TodayX, layout.AxisY));
    }

    /// <summary>
    /// The faceToFace brush paints a second rectangle inside each bar, anchored at ChartBottom. For
    /// example, with ChartBottom 300 and FaceToFaceHeight 20, it covers y 280 to 300 on top of the
    /// translucent base fill.
    /// </summary>
    private void DrawBars(DrawingContext context, RoadmapLayoutResult layout, IBrush fill, IBrush faceToFace, IBrush hairline, IBrush muted)
    {
        context.DrawLine(new Pen(hairline), new Point(layout.LeftMargin, layout.ChartTop), new Point(layout.Width, layout.ChartTop));
        foreach (var bar in layout.Bars)
        {
            // Bars with zero or negative height are skipped, so they produce no empty rounded
            // rectangle.
            if (bar.Height <= 0) { continue; }
            context.FillRectangle(fill, new Rect(bar.X, bar.Y, bar.Width, bar.Height), 2);
            if (bar.FaceToFaceHeight > 0)
            {
                context.FillRectangle(faceToFace, new Rect(bar.X, layout.ChartBottom - bar.FaceToFaceHeight, bar.Width, bar.FaceToFaceHeight), 2);
            }
        }

        if (layout.TargetLineY is { } targetY)
        {
            var dash = new DashStyle([4, 3], 0);
            context.DrawLine(new Pen(muted, 1, dash), new Point(layout.LeftMargin, targetY), new Point(layout.Width, targetY));
        }
    }

    private void DrawGoals(DrawingContext context, RoadmapLayoutResult layout, IBrush text, IBrush muted)
    {
        // Each connector is an elbow of three segments that turns at the horizontal midpoint. For
        // example, X1 100 and X2 200 run horizontally to x 150, go vertically from Y1 to Y2, then
        // run on to x 200.
        foreach (var connector in layout.Connectors)
        {
            var pen = new Pen(muted, 1.2);
            var mid = (connector.X1 + connector.X2) / 2;
            context.DrawLine(pen, new Point(connector.X1, connector.Y1), new Point(mid, connector.Y1));
            context.DrawLine(pen, new Point(mid, connector.Y1), new Point(mid, connector.Y2));
            context.DrawLine(pen, new Point(mid, connector.Y2), new Point(connector.X2, connector.Y2));
        }

        foreach (var goal in layout.Goals)
        {
            var stroke = Color.Parse(RoadmapLayout.StatusColor(goal.Goal.Status));
            var strokeBrush = new SolidColorBrush(stroke);
            // The width is clamped to at least 6, so a goal whose start and end coincide still
            // shows as a small pill.
            var bar = new Rect(goal.X1, goal.Y, Math.Max(6, goal.X2 - goal.X1), goal.Height);
            // Open-ended goals get a translucent fill and a dashed outline. Their label then uses
            // the theme text brush instead of white, because the lighter fill would not give white
            // text enough contrast.
            if (goal.IsOpenEnded)
            {
                context.FillRectangle(new SolidColorBrush(stroke, .35), bar, 6);
                context.DrawRectangle(new Pen(strokeBrush, 1.2, new DashStyle([4, 3], 0)), bar, 6);
            }
            else
            {
                context.FillRectangle(strokeBrush, bar, 6);
            }
            if (goal.ReviewX is { } reviewX)
            {
                // The review marker runs from the bar's bottom edge to 17 units above ChartTop.
                context.DrawLine(new Pen(muted, 1, new DashStyle([2, 3], 0)), new Point(reviewX, goal.Y + goal.Height), new Point(reviewX, layout.ChartTop - 17));
            }
            if (goal.AchievedX is { } achievedX)
            {
                context.DrawEllipse(Brushes.White, new Pen(strokeBrush, 2), new Point(achievedX, goal.Y + goal.Height / 2), 5, 5);
            }

            // The maximum label width is the bar width minus padding, with a floor of 20. The
            // label is only used when the bar is wide enough for it.
            var label = Text(goal.Goal.Title, 12, goal.IsOpenEnded ? text : Brushes.White, BoldFace, Math.Max(20, bar.Width - 16));
            // Bars narrower than 60 get their title to the right in plain text, trimmed to the
            // remaining chart width with a floor of 40. For example, a 40-wide bar ending at x 500
            // in a 700-wide chart allows 192 units of text.
            if (bar.Width >= 60)
            {
                // Clipping to the bar keeps any glyphs that stick out past the rounded ends inside
                // the bar.
                using (context.PushClip(bar))
                {
                    context.DrawText(label, new Point(bar.X + 8, bar.Y + (bar.Height - label.Height) / 2));
                }
            }
            else
            {
                var outside = Text(goal.Goal.Title, 12, text, Face, Math.Max(40, layout.Width - bar.Right - 8));
                context.DrawText(outside, new Point(bar.Right + 6, bar.Y + (bar.Height - outside.Height) / 2));
            }
        }
    }

    private void DrawCheckpoints(DrawingContext context, RoadmapLayoutResult layout, IBrush text, bool dark)
    {
        foreach (var checkpoint in layout.Checkpoints)
        {
            var stroke = new SolidColorBrush(Color.Parse(RoadmapLayout.CheckpointColor(checkpoint.Checkpoint.Status)));
            // Size is the full diagonal. The four vertices sit half of it above, right of, below
            // and left of the centre, which makes a diamond.
            var half = checkpoint.Size / 2;
            var shape = new StreamGeometry();
            using (var sg = shape.Open())
            {
                sg.BeginFigure(new Point(checkpoint.X, checkpoint.Y - half), true);
                sg.LineTo(new Point(checkpoint.X + half, checkpoint.Y));
                sg.LineTo(new Point(checkpoint.X, checkpoint.Y + half));
                sg.LineTo(new Point(checkpoint.X - half, checkpoint.Y));
                sg.EndFigure(true);
            }
            // Calendar-sourced checkpoints are drawn hollow: a fill matching the surface and a
            // 2-unit outline. All other checkpoints are solid.
            if (checkpoint.Checkpoint.FromCalendar)
            {
                context.DrawGeometry(dark ? new SolidColorBrush(Color.Parse("#1E2024")) : Brushes.White, new Pen(stroke, 2), shape);
            }
            else
            {
                context.DrawGeometry(stroke, new Pen(stroke), shape);
            }
            // Labels start 4 units right of the diamond's right vertex, are centred on it
            // vertically and are trimmed at 130 units.
            var label = Text(checkpoint.Checkpoint.Title, 10, text, Face, 130);
            context.DrawText(label, new Point(checkpoint.X + half + 4, checkpoint.Y - label.Height / 2));
        }
    }

    private void DrawAxis(DrawingContext context, RoadmapLayoutResult layout, IBrush hairline, IBrush muted, IBrush text)
    {
        context.DrawLine(new Pen(hairline), new Point(layout.LeftMargin, layout.AxisY), new Point(layout.Width, layout.AxisY));
        foreach (var tick in layout.Ticks)
        {
            context.DrawLine(new Pen(hairline), new Point(tick.X, layout.AxisY), new Point(tick.X, layout.AxisY + 4));
            // Ticks that start a year get bold primary text. Other ticks get muted regular text,
            // trimmed at 60 units.
            var label = Text(tick.Label, 10, tick.IsYearStart ? text : muted, tick.IsYearStart ? BoldFace : Face, 60);
            context.DrawText(label, new Point(tick.X + 2, layout.AxisY + 5));
        }
    }

    /// <summary>
    /// Produces single-line text that is cut with an ellipsis at maxWidth (never below 10). A null
    /// value renders as empty text.
    /// </summary>
    private static FormattedText Text(string value, double size, IBrush brush, global::Avalonia.Media.Typeface face, double maxWidth) =>
        new(value ?? "", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, face, size, brush)
        {
            MaxTextWidth = Math.Max(10, maxWidth),
            MaxLineCount = 1,
            Trimming = TextTrimming.CharacterEllipsis
        };

    /// <summary>
    /// Looks up the key for the current theme variant and uses it only if it is a brush. Otherwise
    /// the hex fallback is parsed into a new solid brush.
    /// </summary>
    private IBrush Brush(string key, string fallback) =>
        this.TryFindResource(key, ActualThemeVariant, out var value) && value is IBrush brush
            ? brush
            : new SolidColorBrush(Color.Parse(fallback));
}
