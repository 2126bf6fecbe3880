/*
 * Draws a scrolling chart of recent long samples on a canvas that it places inside a parent
 * canvas, with one pixel column per sample and the newest sample at the right edge. addValue
 * appends a sample, drops the oldest once the plot width is full, rescans the maximum and asks for
 * a redraw. The parent's size events resize this canvas and trim samples that no longer fit.
 * OnRender derives a rounded vertical scale from the maximum, draws gridlines, both axes and their
 * labels, and then draws the samples as bars or as a connected line.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Eldenix.connection.views
{
    public class Diagram :Canvas
    {
        /// <summary>
        /// Pixel gaps between the canvas edges and the plot area; the left and bottom gaps leave
        /// room for the axis labels.
        /// </summary>
        private const int LEFT_MARGIN   = 17;
        private const int TOP_MARGIN    = 15;
        private const int RIGHT_MARGIN  = 15;
        private const int BOTTOM_MARGIN = 12;
        /// <summary>
        /// Number of horizontal gridlines, and the spacing in pixels between vertical gridlines.
        /// </summary>
        private const int OX_COUNT      = 5;
        private const int OY_STEP       = 20;

        private Typeface arial;
        /// <summary>
        /// Samples in arrival order, oldest first; OnRender draws them left to right, so the last
        /// element lands on the right edge.
        /// </summary>
        private LinkedList<long> values;
        private Pen chartPen;
        private Pen axisPen;
        private Pen subAxisPen;
        /// <summary>
        /// Largest sample held; it starts at 1 and is rescanned on every addValue.
        /// </summary>
        private long maxValue;
        /// <summary>
        /// Chooses between one vertical bar per sample and a polyline through the samples.
        /// </summary>
        private bool isHistogram;

        public Diagram(Canvas _parent, Brush _chart, Brush _axis, Brush _subaxis, bool _isHistoram)
        {
            // The diagram attaches itself to the parent and follows the parent's size, so the
            // caller only needs the reference to feed samples.
            _parent.Children.Add(this);
            _parent.SizeChanged += new SizeChangedEventHandler(_parent_SizeChanged);

            arial    = new Typeface("Arial");
            values   = new LinkedList<long>();
            Width    = _parent.ActualWidth;
            Height   = _parent.ActualHeight;
            chartPen = new Pen(_chart, 1);
            axisPen = new Pen(_axis, 1);
            subAxisPen = new Pen(_subaxis, 1);
            isHistogram = _isHistoram;
            maxValue = 1;
        }

        private void _parent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Width  = e.NewSize.Width;
            Height = e.NewSize.Height;

            // One sample takes one pixel column, so the plot holds the width minus both side
            // margins. The clamp at 0 keeps a parent narrower than the margins from giving a
            // negative count; in that case every sample is dropped.
            int maxVisible = System.Math.Max((int)Width - LEFT_MARGIN - RIGHT_MARGIN, 0);

            if (values.Count > maxVisible)
            {
                int visibleOutsiders = values.Count - maxVisible;

                for (int i = 0; i < visibleOutsiders; i++)
                {
                    values.RemoveFirst();
                }
            }

            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Aliased, pixel-snapped edges keep the 1-pixel lines and bars crisp instead of spread
            // across two device pixels.
            SnapsToDevicePixels = true;
            VisualEdgeMode = EdgeMode.Aliased;

            // Shifting right by 10 divides by 1024, giving values in the units of the Kb label.
            // The next line rounds up to the next multiple of 10, which is never 0. For example, a
            // maxValue of 50000 gives 48, then ((48/10)+1)*10 = 50; a maxValue of 0 or 1 gives 0,
            // then 10.
            int maxVisibleSpeed       = (int)(maxValue >> 10);
            int ySegmentValue         = ((maxVisibleSpeed / 10) + 1) * 10;
            // Pixels per raw sample unit: the plot height divided by the rounded top value,
            // converted back to raw units by shifting left by 10. Because the top value is at
            // least 10, the divisor is never zero.
            double ySegmentPixelValue = (Height - TOP_MARGIN - BOTTOM_MARGIN - 1) / (ySegmentValue << 10);
            
            FormattedText formattedText;
            Point start = new Point();
            Point end = new Point();
            Point textOrigin = new Point();

            start.X = LEFT_MARGIN;
            end.X   = Width - RIGHT_MARGIN;
            start.Y = end.Y = Height - BOTTOM_MARGIN;

            // The five gridlines split the plot height evenly and their labels split the top value
            // evenly. A top of 50 gives labels 10, 20, 30, 40 and 50, with the last line at the
            // top margin.
            double deltaHeight  = (Height - TOP_MARGIN - BOTTOM_MARGIN) / OX_COUNT;
            double ySegment     = (double)ySegmentValue / OX_COUNT;
            double yLegendValue = ySegment;

            for(int i = 0; i < OX_COUNT; i++)
            {
                start.Y -= deltaHeight;
                end.Y   -= deltaHeight;

                dc.DrawLine(subAxisPen, start, end);

                formattedText  = new FormattedText(yLegendValue.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, arial, 8, axisPen.Brush);
                // Labels sit 3 pixels left of the vertical axis and are centred on their gridline.
                textOrigin.X   = LEFT_MARGIN - formattedText.Width - 3;
                textOrigin.Y   = end.Y - (int)(formattedText.Height / 2 + 1);
                dc.DrawText(formattedText, textOrigin);

                yLegendValue += ySegment;
            }

            // Vertical gridlines are laid every OY_STEP pixels, starting at the right edge and
            // moving left; the +1 adds the line on the right edge itself. Each line is labelled
            // with its distance in samples from the newest one: 0, 20, 40 and so on.
            int deltaWidth             = ((int)Width - LEFT_MARGIN - RIGHT_MARGIN) / OY_STEP + 1;
            int visibleValue           = 0;
            start.Y                    = TOP_MARGIN;
            end.Y                      = Height - BOTTOM_MARGIN - 1;
            textOrigin.Y               = end.Y + 3;
            start.X = end.X = Width - RIGHT_MARGIN;

            for (int i = 0; i < deltaWidth; i++)
            {
                dc.DrawLine(subAxisPen, start, end);

                formattedText  = new FormattedText(visibleValue.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, arial, 8, axisPen.Brush);
                textOrigin.X   = end.X - (int)(formattedText.Width / 2 + 1);
                dc.DrawText(formattedText, textOrigin);

                start.X -= OY_STEP;
                end.X = start.X;
                visibleValue += OY_STEP;
            }

            start.X = LEFT_MARGIN;
            end.X = Width - RIGHT_MARGIN;
            start.Y = end.Y = Height - BOTTOM_MARGIN;
            dc.DrawLine(axisPen, start, end);
            formattedText  = new FormattedText("s", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, arial, 12, Brushes.Black);
            textOrigin.X   = Width - RIGHT_MARGIN + 3;
            textOrigin.Y   = Height - BOTTOM_MARGIN - formattedText.Height / 2 - 1;
            dc.DrawText(formattedText, textOrigin);

            start.X = end.X = LEFT_MARGIN;
            start.Y = TOP_MARGIN - 1;
            end.Y = Height - BOTTOM_MARGIN;
            dc.DrawLine(axisPen, start, end);
            formattedText  = new FormattedText("Kb", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, arial, 10, Brushes.Black);
            textOrigin.X   = LEFT_MARGIN - (formattedText.Width / 2);
            textOrigin.Y   = TOP_MARGIN - formattedText.Height - 4;
            dc.DrawText(formattedText, textOrigin);

            // Drawing starts values.Count columns left of the right edge, so the newest sample
            // ends on that edge. With fewer samples than columns, the left part of the plot stays
            // empty.
            start.X = end.X = Width - RIGHT_MARGIN - values.Count;
            start.Y = Height - BOTTOM_MARGIN - 1;
            end.Y   = 0;

            if (isHistogram)
            {
                foreach (long value in values)
                {
                    // Each bar runs from the baseline up to the sample's height, scaled by
                    // ySegmentPixelValue.
                    end.Y = Height - BOTTOM_MARGIN - 1 - value * ySegmentPixelValue;
                    dc.DrawLine(chartPen, start, end);
                    start.X += 1;
                    end.X += 1;
                }
            }
            else
            {
                foreach (long value in values)
                {
                    // In line mode the first segment starts on the baseline, and each later
                    // segment starts where the previous one ended, one pixel to its left.
                    end.X += 1;
                    end.Y = Height - BOTTOM_MARGIN - 1 - value * ySegmentPixelValue;
                    dc.DrawLine(chartPen, start, end);
                    start.X = end.X;
                    start.Y = end.Y;
                }
            }
        }
        
        public void addValue(long _value)
        {
            values.AddLast(_value);

            // The >= check means that after this append the count stays at most one below the plot
            // width, while the resize handler allows exactly the width.
            int maxVisible = (int)Width - LEFT_MARGIN - RIGHT_MARGIN;
            // Before the first layout the width is 0, and the values wait for the resize to trim them.
            if (maxVisible > 0 && values.Count >= maxVisible)
            {
                values.RemoveFirst();
            }

            // The maximum is rescanned over all held samples, so it can fall again once the
            // largest sample has been dropped. All-zero samples give 0, which OnRender still turns
            // into a top value of 10.
            maxValue = 0;
            foreach (long value in values)
            {
                if (value > maxValue)
                {
                    maxValue = value;
                }
            }

            InvalidateVisual();
        }

        public void clear()
        {
            // maxValue keeps its last value until the next addValue rescans it.
            values.Clear();
            InvalidateVisual();
        }
    }
}
