/*
 * Draws an interactive time-series chart on Android. A RelativeLayout hosts two children: a
 * GridView that draws value labels, grid lines and range bands, and a PlotView, shifted right by
 * the label margin, that draws the data. Each series' GraphPoints are converted to pixel heights
 * against their Scale, then MeasureViewPort keeps only the points inside the current ViewPort time
 * window and sets the pixels-per-time factor. One-finger scrolls pan that window and pinches zoom
 * it, both through SetViewPort, which filters again and redraws the plot. Frame size, top margin
 * and the overall time range are static, so all instances and all points share them, and
 * Initialize must run before SetSeries or any drawing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DataObjects;
using Math = System.Math;

namespace MyCar.Droid
{
    public class GraphView2 : RelativeLayout, GestureDetector.IOnGestureListener, ScaleGestureDetector.IOnScaleGestureListener
    {
        private GestureDetector Detector;
        private float PanWidth;
        /// <summary>
        /// PinchStartLocation, StartX and PanWidth are not read by any method shown here.
        /// </summary>
        private PointF PinchStartLocation;
        private ScaleGestureDetector ScaleDetector;
        /// <summary>
        /// Added to the x of every point after the first when a series is drawn, shifting the
        /// polyline horizontally.
        /// </summary>
        private float ScrollDelta;
        private float StartX;
        /// <summary>
        /// Static and read by GraphPoint.MeasurePoint, so changing it here moves the measured
        /// heights of every point in every instance.
        /// </summary>
        protected static float TopMargin;
        protected GridView Grid;
        protected float LabelsMargin;
        protected PlotView Plot;
        /// <summary>
        /// Tap position in plot coordinates; starting at -10 puts it left of the plot's x = 0 until
        /// the first tap.
        /// </summary>
        private float PointX = -10;
        private float PointY = -10;
        protected Scale Sc;
        /// <summary>
        /// Pixels per time unit. It always equals VPort.Multippler, and the pan and zoom gestures
        /// use it to turn a pixel distance into a time distance.
        /// </summary>
        protected float ScaleMultipler;
        protected GraphSeries[] Series;

        protected float StrokeWidth = 1f;

        /// <summary>
        /// Sentinels so that the first GraphPoint(int, float) replaces both bounds. They stay
        /// inverted until a point is created that way, and GraphSeries.Clear restores them.
        /// </summary>
        protected static int MaxTime = int.MinValue;
        protected static int MinTime = int.MaxValue;
        /// <summary>
        /// Static plot-area size. OnSizeChanged, DrawSeries and the snapshot code all overwrite it,
        /// and MeasurePoint and MeasureViewPort read it.
        /// </summary>
        public static float FrameHeight;
        public static float FrameWidth;

        public Paint strokePaint;
        public Paint textPaint;
        public Paint regionPaint;
        public ViewPort VPort;

        public GraphView2(Context ctx) : base(ctx)
        {
        }

        public GraphView2(Context ctx, IAttributeSet attrs) : base(ctx, attrs)
        {
        }

        public GraphView2(Context ctx, IAttributeSet attrs, int defValue) : base(ctx, attrs, defValue)
        {
        }

        /// <summary>
        /// The y argument is adjusted but never used. The time and date lines are placed at fixed
        /// fractions of LabelsMargin above the canvas bottom (0.6 and 0.3), and the text size is
        /// set back to the graph default afterwards so other text is not affected.
        /// </summary>
        private void DrawDate(int time, Canvas canvas, float x, float y)
        {
            var date = new DateTime();
            date = time.FromMyCarTime().ToLocalTime();
            var timeStr = date.ToString("HH:mm:ss");
            var dateStr = date.ToString("dd.MM.yyyy");

            var timetextsize = LabelsMargin * 0.35f;
            var datetextsize = LabelsMargin * 0.25f;
            textPaint.TextSize = timetextsize;
            canvas.DrawText(timeStr, x, canvas.Height - LabelsMargin * 0.6f, textPaint);
            y += textPaint.Descent() - textPaint.Ascent();
            textPaint.TextSize = datetextsize;
            canvas.DrawText(dateStr, x, canvas.Height - LabelsMargin * 0.3f, textPaint);
            textPaint.TextSize = DisplayDimens.Graphtext;
        }

        /// <summary>
        /// Returns the first series whose scale has the same IdParam, or null if none matches.
        /// Series must not be null.
        /// </summary>
        private GraphSeries GetSeries(Scale cale)
        {
            foreach (var item in Series)
                if (item.Scale.IdParam == cale.IdParam)
                    return item;

            return null;
        }

        /// <summary>
        /// Height excludes the bottom date strip (LabelsMargin) and a TopMargin above and below the
        /// frame. Points are measured again because each MeasuredY depends on FrameHeight, then the
        /// window is filtered again with the new width.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            FrameHeight = h - LabelsMargin - TopMargin * 2;
            FrameWidth = w - LabelsMargin;
            if (Series != null)
            {
                foreach (var serie in Series) serie.MeasurePoints();

                MeasureViewPort();
            }

            base.OnSizeChanged(w, h, oldw, oldh);
        }

        /// <summary>
        /// Draws horizontal rules and labels from Sc's Values (top to bottom), three vertical
        /// rules, and translucent bands for scales that have RangeFrom or RangeTo. If no scale has
        /// been chosen yet, a default nine-label scale is created.
        /// </summary>
        public void DrawGrid(Canvas canvas, float frameHeight)
        {
            if (Sc == null)
            {
                Sc = new Scale();
                Sc.Color = Color.Rgb(72, 150, 255);
                Sc.ScaleConfig.Values = new[] {"240 ", "210 ", "180 ", "150 ", "120 ", "90 ", "60 ", "30 ", "0 "};
            }

            textPaint.Color = Sc.Color;
            // Rows are spread evenly over the frame. For example, a 320 px frame with 9 labels
            // gives 40 px per row, and a fainter half-step line is drawn 20 px below each row.
            var stepSize = frameHeight / (Sc.ScaleConfig.Values.Length - 1);
            strokePaint.Color = Color.LightGray;
            for (var i = 0; i < Sc.ScaleConfig.Values.Length; i++)
            {
                var startX = LabelsMargin - 5;
                var y = i * stepSize + TopMargin;
                var width = canvas.Width;
                strokePaint.StrokeWidth = 1;
                canvas.DrawLine(startX, y, canvas.Width, y, strokePaint);
                canvas.DrawLine(LabelsMargin, y + stepSize / 2, canvas.Width, y + stepSize / 2, strokePaint);
                // The text paint is right-aligned (set in Initialize), so labels end 10 px left of
                // the plot edge. Their baseline sits 1.5 TopMargin below each row line.
                canvas.DrawText(Sc.ScaleConfig.Values[i], LabelsMargin - 10, stepSize * i + TopMargin / 2 + TopMargin,
                    textPaint);
            }

            // Half the plot width, so the three lines fall at the plot's left edge, its middle and
            // the canvas's right edge.
            var stepTimeSize = (canvas.Width - LabelsMargin) / 2;
            for (var i = 0; i < 3; i++)
                canvas.DrawLine(i * stepTimeSize + LabelsMargin, TopMargin, i * stepTimeSize + LabelsMargin,
                    canvas.Height - TopMargin / 2, strokePaint);

            if (Series != null)
                foreach (var graphSeries in Series)
                    if (graphSeries.Scale.RangeFrom != null || graphSeries.Scale.RangeTo != null)
                    {
                        regionPaint.Color = Color.Argb(50, graphSeries.Scale.Color.R, graphSeries.Scale.Color.G,
                            graphSeries.Scale.Color.B);
                        // Same mapping as GraphPoint.MeasurePoint. For example, with a 0..40
                        // scale, a 300 px frame and RangeFrom 10, yFrom = TopMargin + 300 - 75. A
                        // missing bound extends the band to the frame bottom or to y = 0.
                        var yFrom = graphSeries.Scale.RangeFrom != null
                            ? TopMargin + frameHeight - frameHeight *
                            ((graphSeries.Scale.RangeFrom.Value - graphSeries.Scale.ScaleConfig.MinWalue) /
                             (graphSeries.Scale.ScaleConfig.MaxValue - graphSeries.Scale.ScaleConfig.MinWalue))
                            : frameHeight + TopMargin;
                        var yTo = graphSeries.Scale.RangeTo != null
                            ? TopMargin + frameHeight - frameHeight *
                            ((graphSeries.Scale.RangeTo.Value - graphSeries.Scale.ScaleConfig.MinWalue) /
                             (graphSeries.Scale.ScaleConfig.MaxValue - graphSeries.Scale.ScaleConfig.MinWalue))
                            : 0;
                        canvas.DrawRect(new RectF(LabelsMargin, yTo, canvas.Width, yFrom), regionPaint);
                    }
        }

        /// <summary>
        /// This base version only refreshes the frame size and draws three date labels for the
        /// window start, middle and end. PlotView calls this virtual overload on every draw, so
        /// overriding it changes what the plot shows.
        /// </summary>
        public virtual void DrawSeries(Canvas canvas, bool forSnapshot = false)
        {
            // The snapshot path has already set the frame size for its own bitmap and must not
            // overwrite it with the canvas's. On screen the width is the full plot canvas, because
            // the plot view itself starts after the label margin.
            if (!forSnapshot)
            {
                FrameHeight = canvas.Height - LabelsMargin - TopMargin * 2;
                FrameWidth = canvas.Width;
            }

            textPaint.Color = Color.Black;
            var stepTimeSize = (canvas.Width - LabelsMargin) / 3;
            var t = VPort.Start;
            var y = canvas.Height - LabelsMargin + TopMargin;
            textPaint.TextAlign = Paint.Align.Left;
            DrawDate((int) t, canvas, 0, y);
            // The midpoint of the window: for Start 1000 and End 3000 this gives 2000.
            t = VPort.End - (VPort.End - VPort.Start) / 2;
            textPaint.TextAlign = Paint.Align.Center;
            DrawDate((int) t, canvas, canvas.Width / 2, y);
            t = VPort.End;
            textPaint.TextAlign = Paint.Align.Right;
            DrawDate((int) t, canvas, canvas.Width, y);
        }

        /// <summary>
        /// Builds the float array for Canvas.DrawLines, where each group of four floats is one
        /// segment. The first visible point is pushed once, then every point twice, which gives
        /// segments (p0,p0), (p0,p1), (p1,p2), and so on. The trailing lone point forms no segment.
        /// </summary>
        public void DrawSeries(Canvas canvas, GraphSeries series)
        {
            if (!series.IsVisible) return;
            strokePaint.Color = series.Scale.Color;
            var lines = new List<float>();
            if (series.VisiblePoints.Count > 0)
            {
                // Time is turned into pixels relative to the window start. For example, X 1500,
                // Start 1000 and Multippler 0.05 give x = 25.
                lines.Add((series.VisiblePoints[0].X - (int) VPort.Start) * VPort.Multippler);
                lines.Add(series.VisiblePoints[0].MeasuredY);
            }
            else
            {
                // With no visible points only this single pair is in the array, so DrawLines has
                // no complete segment to draw.
                lines.Add(0);
                lines.Add(TopMargin + FrameHeight);
            }

            foreach (var point in series.VisiblePoints)
            {
                float x = (point.X - (int) VPort.Start) * VPort.Multippler + ScrollDelta;
                float y = point.MeasuredY;
                lines.Add(x);
                lines.Add(y);
                lines.Add(x);
                lines.Add(y);
            }

            // The series stroke width applies only to this polyline, and 1 px is restored
            // afterwards for the grid lines.
            strokePaint.StrokeWidth = StrokeWidth;
            canvas.DrawLines(lines.ToArray(), strokePaint);
            strokePaint.StrokeWidth = 1f;
        }

        /// <summary>
        /// Only acts for the series whose scale is currently shown (Sc). It finds the visible pair
        /// of points on each side of PointX and interpolates the y at PointX along the straight
        /// line between them. If the tap lies past the last point, both ends of the pair are that
        /// last point.
        /// </summary>
        public void DrawTouchPoint(Canvas canvas, GraphSeries series)
        {
            var pointA = new GraphPoint();
            var pointB = new GraphPoint();
            if (series.Scale.IdParam == Sc.IdParam)
            {
                for (var i = 0; i < series.VisiblePoints.Count; i++)
                {
                    var point = series.VisiblePoints[i];
                    var xc = (point.X - VPort.Start) * VPort.Multippler;

                    if (PointX > xc)
                        if (i < series.VisiblePoints.Count - 1)
                        {
                            var nextPoint = series.VisiblePoints[i + 1];
                            var xn = (nextPoint.X - VPort.Start) * VPort.Multippler;
                            if (PointX < xn)
                            {
                                pointA = point;
                                pointB = series.VisiblePoints[i + 1];
                            }
                        }
                        else
                        {
                            pointA = point;
                            pointB = point;
                        }
                }

                // Linear interpolation: with xa 100, ya 200, xb 200, yb 100 and PointX 150, k =
                // -1, b = 300 and PointY = 150. If no pair was found, both points are still
                // default points with X 0.
                var xa = (pointA.X - VPort.Start) * VPort.Multippler;
                var xb = (pointB.X - VPort.Start) * VPort.Multippler;
                var k = (pointB.MeasuredY - pointA.MeasuredY) / (xb - xa);
                var b = pointA.MeasuredY - k * xa;
                PointY = k * PointX + b;

                textPaint.Color = Color.Argb(170, series.Scale.Color.R, series.Scale.Color.G, series.Scale.Color.B);
                // A wide translucent vertical line marks the tapped x, and a dot in the series
                // colour is drawn at the bottom of the frame below it.
                canvas.DrawLine(PointX, TopMargin, PointX, FrameHeight,
                    new Paint {Color = Color.Argb(30, 200, 200, 200), StrokeWidth = DisplayDimens.LimitGraphPoint * 2});
                canvas.DrawCircle(PointX, FrameHeight + TopMargin, DisplayDimens.LimitGraphPoint * 3, textPaint);
            }
        }

        /// <summary>
        /// Reduces dense data for drawing. Visible points are bucketed by pixel column (x divided
        /// by ParameterGraphLine), and each bucket keeps its first point, a vertical min-max pair
        /// at the first point's x, and its last point. A bucket with a single point gives only that
        /// point.
        /// </summary>
        public List<PointF> GetOptymizedPoints(GraphSeries series)
        {
            var graphPoints = new List<PointF>();
            var groups = new Dictionary<int, GroupPoint>();
            for (var i = 0; i < series.VisiblePoints.Count; i++)
            {
                var x = (series.VisiblePoints[i].X - (int) VPort.Start) * VPort.Multippler;
                var y = series.VisiblePoints[i].MeasuredY;
                // Integer division, so with a bucket width of 4 px the x values 0 to 3.99 all fall
                // in bucket 0.
                var pos = (int) x / DisplayDimens.ParameterGraphLine;
                if (groups.ContainsKey(pos))
                {
                    var point = groups[pos];
                    point.Count++;
                    if (y > point.MaxY) point.MaxY = y;
                    if (y < point.MinY) point.MinY = y;
                    // LastPoint is set only from a bucket's second point onward, which is how
                    // single-point buckets are told apart below.
                    point.LastPoint = new PointF(x, y);
                }
                else
                {
                    groups.Add(pos, new GroupPoint(x, y));
                }
            }

            foreach (var serie in groups)
                if (serie.Value.LastPoint == null)
                {
                    graphPoints.Add(serie.Value.FirstPoint);
                }
                else
                {
                    graphPoints.Add(serie.Value.FirstPoint);
                    graphPoints.Add(new PointF(serie.Value.X, serie.Value.MinY));
                    graphPoints.Add(new PointF(serie.Value.X, serie.Value.MaxY));
                    graphPoints.Add(serie.Value.LastPoint);
                }

            return graphPoints;
        }

        /// <summary>
        /// Renders a fixed 1150x700 image with a 20 px label font. It saves the frame size, label
        /// margin and stroke width, recomputes them for the bitmap, measures every point again and
        /// filters the window, draws grid and plot into separate bitmaps, and composes them. Then
        /// it restores the on-screen values and measures everything again.
        /// </summary>
        public Bitmap GetSnapshotForResolution()
        {
            var width = 1150;
            var height = 700;
            var h = FrameHeight;
            var w = FrameWidth;
            var lm = LabelsMargin;
            var sw = StrokeWidth;

            textPaint.TextSize = 20;
            var t = new Rect();
            // Margins come from the bounds of the first five characters of the string, so the
            // label column fits a five-digit number at the current text size.
            textPaint.GetTextBounds("9999999999999999", 0, 5, t);
            LabelsMargin = t.Width();
            TopMargin = t.Height();
            FrameHeight = height - LabelsMargin - TopMargin * 2;
            FrameWidth = width - LabelsMargin;
            StrokeWidth = 2;
            var screenBitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            // The grid bitmap leaves room for the bottom date strip, and the plot bitmap is
            // narrower by the label column and is drawn at x = LabelsMargin, matching the
            // on-screen layout of the two child views.
            var grid = Bitmap.CreateBitmap(width, height - (int) LabelsMargin, Bitmap.Config.Argb8888);
            var plot = Bitmap.CreateBitmap(width - (int) LabelsMargin, height, Bitmap.Config.Argb8888);
            var screenCanvas = new Canvas(screenBitmap);
            screenCanvas.DrawColor(Color.White);
            var gridCanvas = new Canvas(grid);
            var plotCanvas = new Canvas(plot);
            if (Series != null)
                foreach (var serie in Series)
                {
                    // This must happen before drawing because MeasurePoint reads the static
                    // FrameHeight and TopMargin just set for the bitmap.
                    serie.MeasurePoints();
                    MeasureViewPort();
                }

            DrawGrid(gridCanvas, FrameHeight);
            DrawSeries(plotCanvas, true);
            screenCanvas.DrawBitmap(grid, 0, 0, strokePaint);
            screenCanvas.DrawBitmap(plot, LabelsMargin, 0, strokePaint);
            textPaint.TextSize = DisplayDimens.Graphtext;
            t = new Rect();
            textPaint.GetTextBounds("9999999999999999", 0, 5, t);
            // TopMargin is recomputed from the default graph text size instead of being restored
            // from a saved value, while the other fields are restored from saved values.
            TopMargin = t.Height();
            FrameHeight = h;
            FrameWidth = w;
            LabelsMargin = lm;
            StrokeWidth = sw;
            if (Series != null)
            {
                foreach (var serie in Series) serie.MeasurePoints();

                MeasureViewPort();
            }

            return screenBitmap;
        }

        /// <summary>
        /// Creates the paints, derives LabelsMargin and TopMargin from text bounds, adds the two
        /// child views and creates the gesture detectors. Drawing, touch handling and SetViewPort
        /// all use these objects, so this must be called first.
        /// </summary>
        public void Initialize()
        {
            strokePaint = new Paint();
            strokePaint.AntiAlias = true;
            strokePaint.StrokeWidth = 1;
            strokePaint.Color = Color.LightGray;
            strokePaint.SetStyle(Paint.Style.Stroke);

            textPaint = new Paint();
            textPaint.Color = Color.Blue;
            textPaint.AntiAlias = true;
            textPaint.TextAlign = Paint.Align.Right;
            textPaint.TextSize = DisplayDimens.Graphtext;
            textPaint.SetStyle(Paint.Style.Fill);

            regionPaint = new Paint();
            regionPaint.Color = Color.LightGray;
            regionPaint.SetStyle(Paint.Style.Fill);

            Rect t = new Rect();
            textPaint.GetTextBounds("9999999999999999", 0, 5, t);
            LabelsMargin = t.Width();
            TopMargin = t.Height();

            var measureSpec = MeasureSpec.MakeMeasureSpec(-1, MeasureSpecMode.AtMost);
            Measure(measureSpec, measureSpec);
            // Placeholder frame size until OnSizeChanged supplies the real dimensions.
            FrameHeight = 300;
            FrameWidth = 300;
            Grid = new GridView(Context, this);
            var pm = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            // The grid spans the whole view except the bottom date strip, while the plot is inset
            // on the left by the label column. Plot x = 0 therefore lines up with the grid's
            // LabelsMargin.
            pm.BottomMargin = (int) LabelsMargin;
            Grid.LayoutParameters = pm;
            Plot = new PlotView(Context, this);
            // Lets the plot's Draw override run, since the plot view paints only from code.
            Plot.SetWillNotDraw(false);
            var p1 = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            p1.LeftMargin = (int) LabelsMargin;
            Plot.LayoutParameters = p1;
            AddView(Grid);
            AddView(Plot);
            VPort = new ViewPort {Start = 0, End = 0};
            Detector = new GestureDetector(Context, this);
            ScaleDetector = new ScaleGestureDetector(Context, this);
        }

        /// <summary>
        /// For each visible series, rebuilds VisiblePoints from Points for the window Start..End.
        /// It keeps a few points before Start, collapses runs of equal Y down to their first and
        /// last points, and stops after the first point past End or the final point. Then it sets
        /// the pixels-per-time factor.
        /// </summary>
        public virtual void MeasureViewPort()
        {
            var sw = new Stopwatch();
            sw.Start();
            if (Series == null) return;
            for (var i = 0; i < Series.Length; i++)
            {
                var series = Series[i];
                if (!series.IsVisible) continue;

                GraphPoint last = null;
                var lastY = 0f;
                series.VisiblePoints.Clear();
                for (var j = 0; j < series.Points.Count; j++)
                {
                    var point = series.Points[j];
                    // Points before the window are skipped without updating lastY.
                    if (point.X < VPort.Start) continue;

                    // This is the first point at or after Start. Earlier points are added first
                    // (ten when j > 10, otherwise only j - 1), followed by this point itself.
                    // The order of Points is taken as ascending X.
                    if (j > 0 && series.VisiblePoints.Count == 0)
                    {
                        // When j is 5 the condition j > n fails, so only Points[4] is added before
                        // the current point. When j is 20, Points[10] to Points[19] are added,
                        // then Points[20].
                        var n = 10;
                        if (j > n)
                            for (var k = 10; k > 1; k--)
                                series.VisiblePoints.Add(series.Points[j - k]);
                        series.VisiblePoints.Add(series.Points[j - 1]);
                        series.VisiblePoints.Add(point);
                    }
                    else if (point.X <= VPort.End && j < series.Points.Count - 1)
                    {
                        if (series.VisiblePoints.Count == 0)
                        {
                            series.VisiblePoints.Add(point);
                        }
                        else
                        {
                            // While Y repeats, only the latest repeat is held in last. For Y
                            // values 5, 5, 5, 7 the result is the first 5, the third 5 and the 7.
                            if (series.VisiblePoints.Last().Y == point.Y)
                            {
                                last = point;
                            }
                            else if (series.VisiblePoints.Last().Y != point.Y)
                            {
                                if (last != null) series.VisiblePoints.Add(last);
                                // For binary scales an extra corner point is inserted at the new X
                                // with the previous point's measured height, so the line is drawn
                                // as a step rather than a slope.
                                if (series.Scale.ScaleConfig.IsBinary)
                                {
                                    var newPoint = new GraphPoint();
                                    newPoint.X = point.X;
                                    newPoint.Y = point.Y;
                                    newPoint.MeasuredY = lastY;
                                    series.VisiblePoints.Add(newPoint);
                                }

                                series.VisiblePoints.Add(point);
                                last = null;
                            }
                        }
                    }
                    else
                    {
                        // Reached when past End or at the final point. The pending run end and
                        // this point are added, then the scan stops.
                        if (last != null)
                            series.VisiblePoints.Add(last);
                        series.VisiblePoints.Add(point);
                        break;
                    }

                    // Remembers the pixel height of the last processed point for the binary corner
                    // point above.
                    lastY = point.MeasuredY;
                }
            }

            // Pixels per time unit across the frame. For example, a 1000 px frame over a
            // 20000-unit window gives 0.05.
            VPort.Multippler = FrameWidth / (VPort.End - VPort.Start);
            ScaleMultipler = FrameWidth / (VPort.End - VPort.Start);
            sw.Stop();
        }

        /// <summary>
        /// Pans the window by a pixel distance. dX / ScaleMultipler converts it to time: with 0.05
        /// px per unit, a 10 px drag moves both ends 200 units earlier. Both ends are clamped to
        /// the data range. If either end ends up unchanged, whether from clamping at an edge or
        /// from rounding, nothing moves, so panning never shrinks the window.
        /// </summary>
        public void MoveViewPort(float dX)
        {
            var d = dX / ScaleMultipler;
            var start = (float) Math.Round(VPort.Start - d);
            var end = (float) (Math.Round(VPort.End - d));
            start = start <= MinTime ? MinTime : start;
            end = end >= MaxTime ? MaxTime : end;
            if (start == VPort.Start || end == VPort.End)
                return;
            SetViewPort(start, end);
        }

        #region IOnGestureListener

        public bool OnDown(MotionEvent e)
        {
            return true;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            return true;
        }

        public void OnLongPress(MotionEvent e)
        {
        }

        #region IOnScaleGestureListener Members

        public bool OnScale(ScaleGestureDetector detector)
        {
            // PreviousSpan - CurrentSpan is positive when the fingers move together, which widens
            // the window (zoom out). Spreading the fingers narrows it.
            ScaleViewPort(detector.PreviousSpan - detector.CurrentSpan);
            return true;
        }

        public bool OnScaleBegin(ScaleGestureDetector detector)
        {
            return true;
        }

        public void OnScaleEnd(ScaleGestureDetector detector)
        {
        }

        #endregion

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            // The distance is negated so that dragging content to the right moves the window
            // toward earlier times.
            MoveViewPort(-distanceX);
            return true;
        }

        public void OnShowPress(MotionEvent e)
        {
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            // Converted from layout coordinates to plot coordinates by removing the label column
            // on the left.
            PointX = e.GetX() - LabelsMargin;
            PointY = e.GetY();
            Plot.Invalidate();
            return true;
        }

        #endregion

        public override bool OnTouchEvent(MotionEvent e)
        {
            // One-finger events go only to the pan/tap detector and multi-finger events only to
            // the pinch detector. Returning true keeps the rest of the gesture coming to this
            // view.
            if (e.PointerCount < 2)
                Detector.OnTouchEvent(e);
            else
                ScaleDetector.OnTouchEvent(e);
            return true;
        }

        /// <summary>
        /// Moves both ends outward by scale / ScaleMultipler time units. For example, 30 px at 0.05
        /// px per unit widens the window by 600 on each side. A result narrower than 600 units is
        /// ignored, which sets the zoom-in limit.
        /// </summary>
        public void ScaleViewPort(float scale)
        {
            var start = (float) Math.Round(VPort.Start - scale / ScaleMultipler);
            var end = (float) (Math.Round(VPort.End + scale / ScaleMultipler));

            if (end - start < 600)
                return;
            SetViewPort(start, end);
        }

        public void SetScale(int x)
        {
            // Selects the labels of the series at index x, which must be a valid index into
            // Series, and redraws only the grid.
            Sc = Series[x].Scale;
            Grid.Invalidate();
        }

        public void SetScale(Scale scale)
        {
            Sc = scale;
            Grid.Invalidate();
        }

        /// <summary>
        /// Replaces all series, measures their points, and shows the first visible series' scale.
        /// It then sets the window to the full MinTime..MaxTime range. That range comes from the
        /// static bounds built up by GraphPoint(int, float), so points should be created before
        /// this call. With an empty array the window stays 0..0.
        /// </summary>
        public void SetSeries(GraphSeries[] series)
        {
            VPort = new ViewPort {Start = 0, End = 0};
            Series = series;
            foreach (var graphSeries in Series) graphSeries.MeasurePoints();

            foreach (var graphSeries in Series)
                if (graphSeries.IsVisible)
                {
                    Sc = graphSeries.Scale;
                    break;
                }

            if (Series.Length != 0)
            {
                // t is computed but not used afterwards.
                var t = MaxTime - MinTime;
                t = t < 20000 ? MaxTime : MinTime + 20000;
                foreach (var item in series)
                    if (item.IsVisible)
                    {
                        SetScale(item.Scale);
                        break;
                    }

                SetViewPort(MinTime, MaxTime);
            }
        }

        /// <summary>
        /// Clamps both ends to the data range, then replaces VPort with a new object, so the old
        /// Multippler is discarded until MeasureViewPort sets it again. Only the plot is
        /// invalidated.
        /// </summary>
        public void SetViewPort(float start, float stop)
        {
            start = start <= MinTime ? MinTime : start;
            stop = stop >= MaxTime ? MaxTime : stop;
            VPort = new ViewPort {Start = start, End = stop};
            MeasureViewPort();
            Plot.Invalidate();
        }

        /// <summary>
        /// Use after the data or frame size changes. It measures all points again, filters the
        /// window, switches the labels to the first visible series' scale, and redraws the layout
        /// and both children.
        /// </summary>
        public void Update()
        {
            if (Series == null) return;
            foreach (var serie in Series) serie.MeasurePoints();

            MeasureViewPort();
            foreach (var graphSeries in Series)
                if (graphSeries.IsVisible)
                {
                    Sc = graphSeries.Scale;
                    break;
                }

            Invalidate();
            Grid.Invalidate();
            Plot.Invalidate();
        }

        /// <summary>
        /// Draws only the grid, by delegating to the parent with the shared static FrameHeight.
        /// </summary>
        protected class GridView : View
        {
            private GraphView2 GraphLayout;

            public GridView(Context frame, GraphView2 parent) : base(frame)
            {
                GraphLayout = parent;
            }

            public override void Draw(Canvas canvas)
            {
                base.Draw(canvas);
                GraphLayout.DrawGrid(canvas, FrameHeight);
            }
        }

        /// <summary>
        /// Draws the data layer through the parent's virtual DrawSeries. The constructor forces a
        /// software layer for this view, and each draw logs whether the canvas is hardware
        /// accelerated and how long the draw took.
        /// </summary>
        protected class PlotView : View
        {
            private GraphView2 GraphLayout;

            public PlotView(Context frame, GraphView2 parent) : base(frame)
            {
                GraphLayout = parent;
                SetLayerType(LayerType.Software, null);
            }

            public override void Draw(Canvas canvas)
            {
                Console.WriteLine("Plot accelertaed: " + canvas.IsHardwareAccelerated);
                var sw = new Stopwatch();
                sw.Start();
                base.Draw(canvas);
                GraphLayout.DrawSeries(canvas);
                sw.Stop();
                Console.WriteLine("Plot draw Time " + sw.Elapsed);
            }
        }

        /// <summary>
        /// One sample. X is in the same time units as ViewPort, Y is the raw value, and MeasuredY
        /// is Y converted to a canvas height by MeasurePoint.
        /// </summary>
        public class GraphPoint
        {
            public float MeasuredY;
            public int X;
            public float Y;

            public GraphPoint()
            {
            }

            /// <summary>
            /// Widens the static time range shared by all series. Points made with the
            /// parameterless constructor do not affect it.
            /// </summary>
            public GraphPoint(int x, float y)
            {
                if (x > MaxTime)
                    MaxTime = x;
                if (x < MinTime)
                    MinTime = x;
                X = x;
                Y = y;
            }

            public void MeasurePoint(Scale scale)
            {
                // Maps Y linearly so that MinWalue sits at the frame bottom and MaxValue at its
                // top. For example, with 0..240, a 300 px frame and TopMargin 20, Y = 60 gives 20
                // + 300 - 75 = 245.
                MeasuredY = TopMargin + FrameHeight - FrameHeight * ((Y - scale.ScaleConfig.MinWalue) /
                                                                     (scale.ScaleConfig.MaxValue -
                                                                      scale.ScaleConfig.MinWalue));
            }
        }

        public class GraphSeries
        {
            /// <summary>
            /// Replaces Points. For auto-scaled series it widens the current scale bounds to the
            /// data (values truncated to int) and rounds them to steps through SetScaleRange. Scale
            /// must already be set, and points still need MeasurePoints afterwards.
            /// </summary>
            public List<GraphPoint> GraphPoints
            {
                set
                {
                    this.Points = value;
                    if (Scale.AutoScale && Points.Count > 0)
                    {
                        var maxx = Scale.ScaleConfig.MaxValue;
                        var minx = Scale.ScaleConfig.MinWalue;
                        foreach (var point in Points)
                        {
                            if (point.Y > maxx)
                                maxx = (int) point.Y;
                            if (point.Y < minx)
                                minx = (int) point.Y;
                        }

                        Scale.SetScaleRange(minx, maxx);
                    }
                }
            }

            public bool CanBeOptimized = true;
            public bool IsVisible;
            public string Name;
            public List<GraphPoint> Points = new List<GraphPoint>();
            public Scale Scale;
            public List<GraphPoint> VisiblePoints = new List<GraphPoint>();

            public GraphSeries(Scale scale, string name)
            {
                Name = name;
                Scale = scale;
            }

            public void AddPoint(GraphPoint point)
            {
                Points.Add(point);
            }

            public void AddPoint(GraphPoint point, bool measure)
            {
                // Measuring here uses the static frame height in effect at the time of the call.
                if (measure) point.MeasurePoint(Scale);
                Points.Add(point);
            }

            public void Clear()
            {
                // The time range is static, so clearing any one series resets the bounds for every
                // series and every instance.
                MinTime = int.MaxValue;
                MaxTime = int.MinValue;
                Points.Clear();
                VisiblePoints.Clear();
            }

            public void MeasurePoints()
            {
                foreach (var point in Points) point.MeasurePoint(Scale);
            }
        }

        /// <summary>
        /// Summary of one pixel bucket used by GetOptymizedPoints. X is the x of the bucket's first
        /// point, and MinY and MaxY track the extreme heights seen.
        /// </summary>
        public class GroupPoint
        {
            public Color Color;
            public int Count = 1;
            public PointF FirstPoint;
            public PointF LastPoint;
            public float MaxY;
            public float MinY;
            public float X;

            public GroupPoint(float x, float y)
            {
                MinY = y;
                MaxY = y;
                X = x;
                FirstPoint = new PointF(x, y);
            }

            public GroupPoint(float x, float y, Color color) : this(x, y)
            {
                Color = color;
            }
        }

        public class Scale
        {
            public bool AutoScale;
            public Color Color;
            public int IdParam;
            public int IdParamType;
            public float? RangeFrom;
            public float? RangeTo;
            public ScaleValues ScaleConfig = new ScaleValues();

            public Scale()
            {
            }

            /// <summary>
            /// Copies identifiers and precision from the parameter and picks a preset by parameter
            /// type.
            /// </summary>
            public Scale(Parameter parameter)
            {
                IdParam = parameter.IdParam;
                IdParamType = parameter.IdParamType;
                ScaleConfig.Precision = (float) parameter.Precision;
                SetScale(IdParamType);
            }

            /// <summary>
            /// Presets that set AutoScale start with MaxValue at int.MinValue, so the first
            /// SetScaleRange call always accepts the computed range. Type 6 also starts MinWalue at
            /// int.MaxValue so negative minimums are accepted. Unknown types get a flat -1..-1
            /// range with no labels.
            /// </summary>
            private void SetScale(int idParamType)
            {
                switch (idParamType)
                {
                    case 2:
                        ScaleConfig.MinWalue = 0;
                        ScaleConfig.MaxValue = int.MinValue;
                        Color = Color.Rgb(237, 28, 36);
                        ScaleConfig.Values = new[] {"240 ", "210 ", "180 ", "150 ", "120 ", "90 ", "60 ", "30 ", "0 "};
                        ScaleConfig.IsBinary = false;
                        AutoScale = true;
                        ScaleConfig.Step = 5;
                        break;
                    case 5:
                        ScaleConfig.MinWalue = 0;
                        ScaleConfig.MaxValue = int.MinValue;
                        Color = Color.Rgb(39, 205, 89);
                        ScaleConfig.Values = new[] {"7000", "6000", "5000", "4000", "3000", "2000", "1000", "0"};
                        ScaleConfig.IsBinary = false;
                        AutoScale = true;
                        ScaleConfig.Step = 100;
                        break;
                    case 16:
                        ScaleConfig.MinWalue = 0;
                        ScaleConfig.MaxValue = 3;
                        Color = Color.Rgb(255, 127, 39);
                        // Labels run top to bottom over the 0..3 range, so only the rows for 1 and
                        // 0 are labelled.
                        ScaleConfig.Values = new[] {"", "", "1", "0"};
                        ScaleConfig.IsBinary = true;
                        break;
                    case 7:
                        ScaleConfig.MinWalue = 0;
                        ScaleConfig.MaxValue = 30;
                        Color = Color.Rgb(0, 0, 0);
                        ScaleConfig.Values = new[] {"30 ", "25 ", "20 ", "15 ", "10 ", "5 ", "0 "};
                        ScaleConfig.IsBinary = false;
                        break;
                    case 1:
                        ScaleConfig.MinWalue = 0;
                        ScaleConfig.MaxValue = int.MinValue;
                        Color = Color.Rgb(230, 230, 0);
                        ScaleConfig.Values = new[]
                            {"100 ", "90 ", "80 ", "70 ", "60 ", "50 ", "40 ", "30 ", "20 ", "10 ", "0 "};
                        ScaleConfig.IsBinary = false;
                        AutoScale = true;
                        ScaleConfig.Step = 1;
                        break;
                    case 6:
                        ScaleConfig.MinWalue = int.MaxValue;
                        ScaleConfig.MaxValue = int.MinValue;
                        Color = Color.Rgb(4, 180, 255);
                        ScaleConfig.Values = new[] {"100", "80", "60 ", "40 ", "20 ", "0 ", "-20 "};
                        ScaleConfig.IsBinary = false;
                        AutoScale = true;
                        ScaleConfig.Step = 1;
                        break;
                    case 22:
                        ScaleConfig.MinWalue = 0;
                        ScaleConfig.MaxValue = 40;
                        Color = Color.Rgb(64, 128, 128);
                        ScaleConfig.Values = new[] {"40 ", "35 ", "30 ", "25 ", "20 ", "15 ", "10 ", "5 ", "0 "};
                        ScaleConfig.IsBinary = false;
                        break;
                    case 21:
                        ScaleConfig.MinWalue = 0;
                        ScaleConfig.MaxValue = 40;
                        Color = Color.Rgb(163, 73, 164);
                        ScaleConfig.Values = new[] {"40 ", "35 ", "30 ", "25 ", "20 ", "15 ", "10 ", "5 ", "0 "};
                        ScaleConfig.IsBinary = false;
                        break;
                    default:
                        ScaleConfig.MinWalue = -1;
                        ScaleConfig.MaxValue = -1;
                        Color = Color.Gray;
                        ScaleConfig.IsBinary = false;
                        break;
                }
            }

            /// <summary>
            /// Makes the next SetScaleRange accept any range. MaxValue goes back to int.MinValue,
            /// and MinWalue goes to int.MaxValue unless it was 0, in which case it stays 0.
            /// </summary>
            public void Reset()
            {
                if (AutoScale)
                {
                    ScaleConfig.MinWalue = ScaleConfig.MinWalue == 0 ? 0 : int.MaxValue;
                    ScaleConfig.MaxValue = int.MinValue;
                }
            }

            /// <summary>
            /// Rounds min and max out to whole multiples of Step, keeping at most 13 steps. Type 1
            /// recomputes Step once as (max - min) / 13 and adds no extra step at the top. Other
            /// types increase Step by one until the count fits and add one step above max. The
            /// scale is updated only if the new range contains the current one.
            /// </summary>
            public void SetScaleRange(float min, float max)
            {
                var speedscale = IdParamType == 1;
                var floater = speedscale ? 0 : 1;

                // For example, type 2 with Step 5, min 0 and max 137 gives 28 steps. Step then
                // grows to 11, giving 13 + 1 = 13 steps and a range of 0..143. Type 1 with min 0
                // and max 65 gets Step 5 and a range of 0..65.
                var maxStep = (int) (max / ScaleConfig.Step) + floater;
                var minStep = (int) (min / ScaleConfig.Step);
                if (speedscale)
                {
                    if (maxStep - minStep > 13)
                    {
                        ScaleConfig.Step = (max - min) / 13;
                        maxStep = (int) (max / ScaleConfig.Step) + floater;
                        minStep = (int) (min / ScaleConfig.Step);
                    }
                }
                else
                {
                    while (maxStep - minStep > 13)
                    {
                        ScaleConfig.Step += 1;
                        maxStep = (int) (max / ScaleConfig.Step) + floater;
                        minStep = (int) (min / ScaleConfig.Step);
                    }
                }


                // The lower bound drops by one extra step unless it is already 0 and min is not
                // negative. With Step 5 and min 12, minStep 2 becomes 1 and the minimum is 5. With
                // min -7, minStep -1 becomes -2 and the minimum is -10.
                minStep += minStep == 0 && min >= 0 ? 0 : -1;
                var size = maxStep - minStep;
                var newMax = ScaleConfig.Step * maxStep;
                var newMin = ScaleConfig.Step * minStep;
                // The range only grows: a candidate narrower than the current bounds on either
                // side is discarded.
                if (ScaleConfig.MaxValue > newMax || ScaleConfig.MinWalue < newMin)
                    return;
                ScaleConfig.MaxValue = newMax;
                ScaleConfig.MinWalue = newMin;
                ScaleConfig.Values = new string[size + 1];
                // Values are filled from the bottom up, so Values[0] holds the top label. In the
                // 0..143 example it reads "143" and the last entry reads "0".
                for (var i = 0; i < ScaleConfig.Values.Length; i++)
                    ScaleConfig.Values[ScaleConfig.Values.Length - i - 1] =
                        ((i + minStep) * ScaleConfig.Step).ToString("0.#");
            }

            public class ScaleValues
            {
                public bool IsBinary;
                /// <summary>
                /// The defaults form an inverted range, so the first computed range always passes
                /// the containment check in SetScaleRange.
                /// </summary>
                public float MaxValue = int.MinValue;
                public float MinWalue = int.MaxValue;
                public float Precision = 1;
                public float Step;
                public string[] Values;
            }
        }

        /// <summary>
        /// The visible time window. Start and End are in point X units, and Multippler is the
        /// pixels-per-unit factor set by MeasureViewPort.
        /// </summary>
        public class ViewPort
        {
            public float End;
            public float Multippler;
            public float Start;

            public ViewPort()
            {
            }

            public void SetViewPort(float start, float range)
            {
            }
        }
    }
}
