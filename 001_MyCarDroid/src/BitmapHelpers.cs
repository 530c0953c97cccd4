/*
 * Turns bitmaps into circular or rounded-corner images for display. The first GetCroppedBitmap
 * overload copies a square region of the source into a new square bitmap clipped to a circle,
 * optionally adds a blue ring and applies a matrix. The second overload erases the corners of the
 * given bitmap in place. LoadAndResizeBitmap decodes a file and passes it to the circular crop.
 */
using System;

using Android.Graphics;

namespace MyCar.Droid
{
	public static class BitmapHelpers
	{
		public static Bitmap GetBitmapClippedCircle(Bitmap bitmap)
		{
			return null;
		}

		/// <summary>
		/// Returns the cropped bitmap.
		/// </summary>
		/// <returns>The cropped bitmap.</returns>
		public static Bitmap GetCroppedBitmap(Bitmap scaleBitmapImage, Matrix matrix, int size = 400, bool drawBorder = false)
		{
			var width = size;
			var height = width;

			// The shorter side sets the size of the square region taken from the source.
			var smallestSize = scaleBitmapImage.Width < scaleBitmapImage.Height ? scaleBitmapImage.Width : scaleBitmapImage.Height;

			// The region is offset by a third of the excess, not half; for 900x600, smallest is
			// 600, xStart 100, yStart 0, giving source rect (100,0)-(700,600).
			var xStart = (scaleBitmapImage.Width - smallestSize) / 3;
			var yStart = (scaleBitmapImage.Height - smallestSize) / 3;
			var xEnd = xStart + smallestSize;
			var yEnd = yStart + smallestSize;

			// The result is a new size-by-size bitmap, so the source bitmap is never drawn on.
			Bitmap? softwareBitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
			Canvas? tempCanvas = new Canvas(softwareBitmap);
			
			Bitmap? bitmap = scaleBitmapImage;

			var roundedRectPath = new Path();
			// For a square output the radius is height/2, so size 400 gives a circle centred at
			// (200,200) with radius 200 touching all four edges.
			roundedRectPath.AddCircle(width / 2, height / 2, Java.Lang.Math.Min(width, height / 2), Path.Direction.Ccw);

			// Clipping before drawing leaves every pixel outside the circle transparent.
			tempCanvas.ClipPath(roundedRectPath);

			tempCanvas.DrawBitmap(bitmap, new Rect(xStart, yStart, xEnd, yEnd), new Rect(0, 0, width, height), null);

			
			// The ring is drawn on the same circle while the clip is still active, so the outer
			// half of the stroke is cut off.
			if(drawBorder)
			{
				float strokeWidth = DisplayDimens.Stroke;
				float halfStrokeWidth = strokeWidth / 2.0f; 

				Paint strokePaint = new Paint(PaintFlags.AntiAlias);
				strokePaint.SetStyle(Paint.Style.Stroke);
				strokePaint.StrokeWidth = strokeWidth;
				strokePaint.Color = Color.Rgb(64, 191, 245);

				tempCanvas.DrawPath(roundedRectPath, strokePaint);
			}

			softwareBitmap = Bitmap.CreateScaledBitmap(softwareBitmap, width, height, false);

			if (matrix != null)
			{
				// Filtering is on, and the returned bitmap takes the size of the transformed
				// bounds rather than width by height.
				softwareBitmap = Bitmap.CreateBitmap(softwareBitmap, 0, 0, width, height, matrix, true);
			}

			return softwareBitmap;
		}
		/// <summary>
		/// Draws straight onto the passed bitmap and returns that same object, so the bitmap must
		/// be mutable for the Canvas constructor to accept it.
		/// </summary>
		public static Bitmap GetCroppedBitmap(Bitmap scaleBitmapImage, int width, int height, bool drawBorder = false)
		{
			var baseCanvas = new Canvas(scaleBitmapImage);
			var roundedRectPath = new Path();

			roundedRectPath.AddRoundRect(0.0f, 0.0f, (float)scaleBitmapImage.Width, (float)scaleBitmapImage.Height, 10.0f, 10.0f, Path.Direction.Ccw);
			var outsidePath = new Path(roundedRectPath);
			// Inverse winding fills everything outside the rounded rectangle; with the Clear mode
			// below, the four corners beyond the 10-pixel radius become transparent.
			outsidePath.SetFillType(Path.FillType.InverseWinding);
			var clearPaint = new Paint(PaintFlags.AntiAlias);
			clearPaint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.Clear));
			baseCanvas.DrawPath(outsidePath, clearPaint);
			// Clipping afterwards keeps the optional border stroke inside the rounded shape.
			baseCanvas.ClipPath(roundedRectPath);

			if (drawBorder)
			{
				float strokeWidth = DisplayDimens.Stroke;
				float halfStrokeWidth = strokeWidth / 2.0f;

				Paint strokePaint = new Paint(PaintFlags.AntiAlias);
				strokePaint.SetStyle(Paint.Style.Stroke);
				strokePaint.StrokeWidth = strokeWidth;
				strokePaint.Color = Color.Rgb(64, 191, 245);

				baseCanvas.DrawPath(roundedRectPath, strokePaint);
			}
			return scaleBitmapImage;
		}

		public static Bitmap LoadAndResizeBitmap(this string fileName, int width, int height)
		{
			// DecodeFile yields null when the file cannot be decoded, and null is then returned;
			// otherwise the result is a 400-pixel circular crop without border or matrix.
			Bitmap? softwareBitmap = BitmapFactory.DecodeFile(fileName);
			return softwareBitmap != null ? GetCroppedBitmap(softwareBitmap, null, 400, false) : null;
		}
	}
}
