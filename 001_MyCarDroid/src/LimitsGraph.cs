/*
 * Draws a speed-versus-limit chart on top of GraphView2. Series[0] holds speeds, Series[1] a
 * parallel series whose indexes match it, and Series[2] the speed limits. SetIds builds per-driver
 * colours and top speeds using the IDs map from point X to driver id, which must be filled first.
 * MeasureViewPort picks the points inside VPort and sets the pixel multiplier. DrawSeries then
 * paints speed segments coloured by driver, the limit as a red step line, and a labelled marker at
 * each driver's top speed. X values map to pixels as (X - (int)VPort.Start) * VPort.Multippler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AlfaUtils;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Util;
using AutologAPIRequests.Responses;

namespace MyCar.Droid
{
    public class LimitsGraph : GraphView2
    {
        /// <summary>
        /// Per-driver drawing state: the palette colour, plus the highest speed seen and the point
        /// where it occurred.
        /// </summary>
        public class Driver
        {
            public Color Color;
            public float MaxSpeed;
            public GraphPoint MaxSpeedPoint;
        }
        
        /// <summary>
        /// Palette handed out in order by GetNextColor; drivers beyond its length reuse colours
        /// from the start.
        /// </summary>
        Color[] Colors = new Color[] {
            Color.Rgb(72,150,255),
            Color.Rgb(145,139,245), 
            Color.Rgb(243,220,141),
            Color.Rgb(156,228,184),
            Color.Rgb(255,128,128),
            Color.Rgb(145,70,245),
            Color.Rgb(243,220,141),
            Color.Rgb(156,228,184)
        };
        /// <summary>
        /// Index of the last colour handed out; -1 makes the next call return Colors[0].
        /// </summary>
        private int CurrentColor = -1;
        /// <summary>
        /// Driver state keyed by driver id and rebuilt by SetIds.
        /// </summary>
        public Dictionary<long, Driver> Drivers = new Dictionary<long, Driver>();
        /// <summary>
        /// Maps a point's X value to a driver id. DrawSpeedSeries and SetIds look up points through
        /// it, so a missing X throws KeyNotFoundException.
        /// </summary>
        public Dictionary<int, long> IDs = new Dictionary<int, long>();

        public LimitsGraph(Context ctx) : base(ctx)
        {
            StrokeWidth = DisplayDimens.LimitsGraphLine;
        }

        public LimitsGraph(Context ctx, IAttributeSet attrs) : base(ctx, attrs)
        {
            StrokeWidth = DisplayDimens.LimitsGraphLine;
        }

        public LimitsGraph(Context ctx, IAttributeSet attrs, int defValue) : base(ctx, attrs, defValue)
        {
            StrokeWidth = DisplayDimens.LimitsGraphLine;
        }

        void DrawDriversMaxSpeed(Canvas gctx)
        {
            foreach (var key in Drivers.Keys)
            {
                var driver = Drivers[key];
                // Skips drivers whose peak lies outside the viewport or whose maximum is
                // effectively zero, so no marker is drawn for a driver that never moved.
                if (driver.MaxSpeedPoint.X < VPort.Start || driver.MaxSpeedPoint.X > VPort.End || driver.MaxSpeed <= 1e-6f)
                    continue;

                textPaint.Color = driver.Color;
                // Example: Start 100, Multippler 5 and X 150 give 250 px.
                var x = (driver.MaxSpeedPoint.X - (int)VPort.Start) * VPort.Multippler;
                var y = driver.MaxSpeedPoint.MeasuredY;
                textPaint.TextAlign = Paint.Align.Left;
                    
                gctx.DrawCircle(x,y, DisplayDimens.LimitGraphPoint, textPaint);
                    
                // The label uses the point's Y, which SetIds keeps equal to MaxSpeed.
                var s = $"V-max {driver.MaxSpeedPoint.Y} km/h";
                var rect = new Rect();
                textPaint.GetTextBounds(s, 0, s.Length, rect);
                var textWidth = rect.Width();
                    
                // Keeps the label inside the frame. With FrameWidth 1000, x 950 and a text 120 px
                // wide, the label starts at 880; a negative x starts it at 0; otherwise it starts
                // at the marker. It sits one marker radius above the point.
                gctx.DrawText(s, x + textWidth > FrameWidth ? FrameWidth-textWidth : x<0 ? 0 : x, y - DisplayDimens.LimitGraphPoint,  textPaint);
                // Restores right alignment after the left-aligned label is drawn.
                textPaint.TextAlign = Paint.Align.Right;
            }
        }

        void DrawLimitsSeries(Canvas gctx, GraphSeries limitsSeries)
        {
            strokePaint.StrokeWidth = DisplayDimens.LimitsGraphLimitLine;
            strokePaint.Color = Color.Red;
            
            Path p = new Path();
            for(int i=0; i<limitsSeries.VisiblePoints.Count; i++)
            {
                var x = (limitsSeries.VisiblePoints[i].X - (int)VPort.Start) * VPort.Multippler;
                var y = limitsSeries.VisiblePoints[i].MeasuredY;
                // The first point also draws back to x = 0, which extends the first limit level to
                // the left edge; the path continues from there.
                if (i==0)
                {
                    p.MoveTo(x, y);
                    p.LineTo(0, y);
                }
                else
                {
                    p.LineTo(x, y);
                }
            }
            gctx.DrawPath(p, strokePaint);
        }
        
        void DrawSpeedSeries(Canvas gctx, GraphSeries speedSeries, GraphSeries idSeries)
        {
            strokePaint.StrokeWidth = StrokeWidth;
            // lastX starts at 0 and lastY at the first point's height, so the first segment runs
            // flat from the left edge to the first visible point.
            float lastX = 0, lastY = 0;
            if (speedSeries.VisiblePoints.Count>0)
                lastY = speedSeries.VisiblePoints[0].MeasuredY;
            for (int i = 0; i < speedSeries.VisiblePoints.Count; i++)
            {
                // Each segment takes the colour of the driver at its end point, found through IDs
                // and then Drivers.
                strokePaint.Color = Drivers[IDs[speedSeries.VisiblePoints[i].X]].Color;
                var x = (speedSeries.VisiblePoints[i].X - (int) VPort.Start) * VPort.Multippler;
                var y = speedSeries.VisiblePoints[i].MeasuredY;
                gctx.DrawLine(lastX, lastY, x, y, strokePaint);
                    
                lastX = x;
                lastY = y;
            }
            strokePaint.StrokeWidth = 1;
        }

        public override void DrawSeries(Canvas gctx, bool forSnapshot = false)
        {
            // The base drawing runs first, and the overlays below are painted on top of it.
            base.DrawSeries(gctx);
            if (Series == null)
                return;

            var speedSeries = Series[0];
            var driverIdSeries = Series[1];
            var limitsSeries = Series[2];
            
            // The call order sets stacking: the red limit line covers the speed segments, and the
            // max-speed markers are drawn last, over both.
            DrawSpeedSeries(gctx, speedSeries, driverIdSeries);
            DrawLimitsSeries(gctx, limitsSeries);
            DrawDriversMaxSpeed(gctx);
        }

        public Color GetNextColor()
        {
            CurrentColor++;
            // Wraps to 0 past the end, so from 7 the next call returns Colors[0].
            CurrentColor = CurrentColor < Colors.Length ? CurrentColor : 0;
            return Colors[CurrentColor];
        }

        public override void MeasureViewPort()
        {
            // Timing starts before the null check, and the elapsed time is printed only when
            // series exist.
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            if (Series == null)
                return;
            
            var speedSeries = Series[0];
            var driverIdSeries = Series[1];
            speedSeries.VisiblePoints.Clear();
            driverIdSeries.VisiblePoints.Clear();
            
            for (int i = 0; i < speedSeries.Points.Count; i++)
            {
                var point = speedSeries.Points[i];
                // Speed and id series are read at the same index, so the id series needs at least
                // as many points; both visible lists stay index-aligned.
                var idPoint = driverIdSeries.Points[i];
                // The scan treats Points as ordered by X: the first point at or after Start opens
                // the window and the first point beyond End closes it.
                if (point.X >= VPort.Start)
                {
                    //Przed punktem
                    if (i > 0 && speedSeries.VisiblePoints.Count == 0)
                    {
                        // The point just before Start is added once, so the line enters from the
                        // left edge instead of starting mid-frame.
                        speedSeries.VisiblePoints.Add(speedSeries.Points[i-1]);
                        driverIdSeries.VisiblePoints.Add(driverIdSeries.Points[i-1]);
                    }
                    
                    speedSeries.VisiblePoints.Add(point);
                    driverIdSeries.VisiblePoints.Add(idPoint);
                    
                    //Za punktem
                    if (point.X > VPort.End)
                    {
                        // The first point past End is kept before stopping, so the line reaches
                        // the right edge.
                        break;
                    }
                }
            }
            MeasureViewPortLimit();
            // Pixels per X unit; for example, FrameWidth 1000 over a 100-to-300 window gives 5.
            VPort.Multippler = FrameWidth / (VPort.End - VPort.Start);
            ScaleMultipler = FrameWidth / (VPort.End - VPort.Start);
            
            stopWatch.Stop();
            
             Console.WriteLine("normal " + stopWatch.Elapsed.ToString());
        }

        /// <summary>
        /// Alternative measurement that also thins the data by cutting a run of equal speeds to its
        /// first and last point. Example: Y values 50, 50, 50, 60 keep the first 50, the third 50
        /// and the 60. Unlike MeasureViewPort, it adds no point before Start. At the first point
        /// past End it adds only the pending run end, not that point.
        /// </summary>
        public void MeasureViewPort3()
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            var speedSeries = Series[0];
            var driverIdSeries = Series[1];
            GraphPoint lastPoint = null;
            GraphPoint lastIdPoint = null;
            speedSeries.VisiblePoints.Clear();
            driverIdSeries.VisiblePoints.Clear();
            
            GC.Collect();
            
            for (int i = 0; i < speedSeries.Points.Count; i++)
            {
                var point = speedSeries.Points[i];
                var idPoint = driverIdSeries.Points[i];
                
                if (point.X >= VPort.Start)
                {
                    if (point.X > VPort.End)
                    {
                        if (lastPoint == null)
                            break;
                        speedSeries.VisiblePoints.Add(lastPoint);
                        driverIdSeries.VisiblePoints.Add(lastIdPoint);
                        break;
                    }

                    
                    if (speedSeries.VisiblePoints.Count == 0)
                    {
                        speedSeries.VisiblePoints.Add(point);
                        driverIdSeries.VisiblePoints.Add(driverIdSeries.Points[i]);
                    }
                    else if (speedSeries.VisiblePoints.Last().Y == point.Y)
                    {
                        // Remembers the latest point of a flat run; it is added only when the
                        // value changes or the window ends.
                        lastPoint = point;
                        lastIdPoint = driverIdSeries.Points[i];
                    }
                    else if (speedSeries.VisiblePoints.Last().Y != point.Y)
                    {
                        if (lastPoint != null)
                        {
                            speedSeries.VisiblePoints.Add(lastPoint);
                            driverIdSeries.VisiblePoints.Add(lastIdPoint);
                        }

                        speedSeries.VisiblePoints.Add(point);
                        driverIdSeries.VisiblePoints.Add(driverIdSeries.Points[i]);
                        lastPoint = null;
                    }
                }
            }
            
            MeasureViewPortLimit();
            VPort.Multippler = FrameWidth / (VPort.End - VPort.Start);
            ScaleMultipler = FrameWidth / (VPort.End - VPort.Start);
            
            stopWatch.Stop();
            
             Console.WriteLine("normal " + stopWatch.Elapsed.ToString());
        }

        /// <summary>
        /// Builds the visible limit points as a step line. lastValue follows the MeasuredY of the
        /// previous point in the whole list, including points before Start. When the limit changes,
        /// three points are added: the pending end of the flat run, a corner at the new X with the
        /// old height, and the new point, which gives a vertical edge. Example: X 0, 10, 20 with
        /// limits 50, 50, 70 give (0,50), (10,50), a corner at 20 on the old height, then (20,70).
        /// </summary>
        public void MeasureViewPortLimit()
        {
            var limitsSeries = Series[2];
            GraphPoint lastPoint = null;
            var lastValue = 0f;
            limitsSeries.VisiblePoints.Clear();
            
            for (int i = 0; i < limitsSeries.Points.Count; i++)
            {
                var point = limitsSeries.Points[i];
                if (point.X >= VPort.Start)
                {
                    if (point.X > VPort.End)
                    {
                        if(lastPoint != null)
                            limitsSeries.VisiblePoints.Add(lastPoint);
                        // At the first point past End, the current level is extended to that X at
                        // the old height and the scan stops; the point itself is not added.
                        var newStepPoint = new GraphPoint {X = point.X, Y = point.Y, MeasuredY = lastValue};
                        limitsSeries.VisiblePoints.Add(newStepPoint);

                        return;
                    }
                    
                    if (limitsSeries.VisiblePoints.Count == 0)
                    {
                        limitsSeries.VisiblePoints.Add(point);
                    }
                    else if (limitsSeries.VisiblePoints.Last().Y == point.Y)
                    {
                        lastPoint = point;
                    }
                    else if (limitsSeries.VisiblePoints.Last().Y != point.Y)
                    {
                        if (lastPoint != null)
                            limitsSeries.VisiblePoints.Add(lastPoint);
                        var newStepPoint = new GraphPoint {X = point.X, Y = point.Y, MeasuredY = lastValue};
                        limitsSeries.VisiblePoints.Add(newStepPoint);
                        limitsSeries.VisiblePoints.Add(point);
                        lastPoint = null;
                    }
                }

                // Updated after the checks, so the corner points above use the previous point's
                // height.
                lastValue = point.MeasuredY;
            }
        }

        /// <summary>
        /// Rebuilds Drivers from two parallel series. At each index, the X of series[1] is looked
        /// up in IDs to get the driver id, and the series[0] point at the same index supplies the
        /// speed in its Y. A driver's first point gives it the next colour; later points replace
        /// the maximum only when strictly higher, so ties keep the earliest point. The colour cycle
        /// restarts here, but IDs is not cleared.
        /// </summary>
        public void SetIds(GraphSeries[] series)
        {
            Drivers.Clear();
            CurrentColor = -1;
            var driverIdSeries = series[0];
            var driversMaxSpeeds = series[1];

            for (int i = 0; i < driversMaxSpeeds.Points.Count; i++)
            {
                var idPoint = driversMaxSpeeds.Points[i];
                var speed = driverIdSeries.Points[i];

                if (!Drivers.ContainsKey(IDs[idPoint.X])) //IdKierowcy nie ma w dictionary
                    Drivers.Add(IDs[idPoint.X], new Driver {Color = GetNextColor(), MaxSpeed = speed.Y, MaxSpeedPoint = speed});
                else
                {
                    var driver = Drivers[IDs[idPoint.X]];
                    if (speed.Y > driver.MaxSpeed)
                    {
                        driver.MaxSpeed = speed.Y;
                        driver.MaxSpeedPoint = speed;
                    }
                }
            }
        }
    }
}
