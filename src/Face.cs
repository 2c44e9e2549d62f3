/*
 * Holds one photo with two eye positions and turns it into a grayscale image of fixed size with
 * the eyes level and aligned. Format draws Original into a new Final bitmap, sized from
 * FaceSettings, through a gray color matrix and a chain of transforms built from the eye
 * coordinates. It can then equalize the histogram of Final. The eye coordinates must be set before
 * Format is called, and Final stays null until then.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace FaceTool
{
	[Serializable]
	public class Face
	{
		/// <summary>
		/// Eye distance measured in the last Format call, rounded to whole pixels by GetDistance2D.
		/// </summary>
		private double dbe;
		public Bitmap Original { get; set; }
		public Bitmap Final { get; private set; }
		public string FileName { get; private set; }

		#region Coordinates

		/// <summary>
		/// Eye positions in Original's pixels; zero counts as unset for ResetCoordinates and
		/// PartialEmptyTest.
		/// </summary>
		public int RightX { get; set; }
		public int RightY { get; set; }
		public int LeftX { get; set; }
		public int LeftY { get; set; }

		#endregion Coordinates


		public Face(Bitmap pImage, string pFileName)
		{
			Original = pImage;
			FileName = pFileName;
		}

		public Face(string pFileName) : this(new Bitmap(pFileName), Path.GetFileNameWithoutExtension(pFileName)) { }


		internal void ResetCoordinates()
		{
			RightX = 0;
			RightY = 0;
			LeftX = 0;
			LeftY = 0;
		}

		public void Format(FaceSettings pSet)
		{
			ImageAttributes atr = new ImageAttributes();
			// Each output channel becomes 0.3 R + 0.59 G + 0.11 B, so R = G = B, which lets
			// HistogramEqualization read only R.
			ColorMatrix matrix = new ColorMatrix(new[] {
				new[]{.3f, .3f, .3f, 0f, 0f},
				new[]{.59f, .59f, .59f, 0f, 0f},
				new[]{.11f, .11f, .11f, 0f, 0f},
				new[]{0f, 0f, 0f, 1f, 0f},
				new[]{0f, 0f, 0f, 0f, 1f}
			});
			atr.SetColorMatrix(matrix);

			SetFinal(pSet);
			Graphics g = Graphics.FromImage(Final);
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			// The point mapping is: move the left eye to the origin, rotate about it, scale, then
			// shift it to (Margin, Top).
			g.TranslateTransform(-LeftX, -LeftY);
			var y = Math.Abs(RightY - LeftY);
			dbe = GetDistance2D(RightX, RightY, LeftX, LeftY);
			// Asin of the vertical offset over the eye distance gives the tilt; the sign is
			// flipped when the left eye sits higher, so rotation levels the eyes.
			var angle = LeftY < RightY ? -1d * RadianToDegree(Math.Asin(y / dbe)) : RadianToDegree(Math.Asin(y / dbe));
			g.RotateTransform(Convert.ToSingle(angle), System.Drawing.Drawing2D.MatrixOrder.Append);
			// Makes the measured eye distance equal pSet.DBE; for example, DBE 100 over a measured
			// 200 gives 0.5.
			float ratio = Convert.ToSingle(pSet.DBE / dbe);
			g.ScaleTransform(ratio, ratio, System.Drawing.Drawing2D.MatrixOrder.Append);
			g.TranslateTransform(pSet.Margin, pSet.Top, System.Drawing.Drawing2D.MatrixOrder.Append);
			g.DrawImage(Original, new Rectangle(0, 0, Original.Width, Original.Height), 0, 0, Original.Width, Original.Height, GraphicsUnit.Pixel, atr);
			g.Dispose();
			atr.Dispose();

			if (pSet.Equalize)
			{
				HistogramEqualization(Final);
			}
		}

		/// <summary>
		/// Maps each gray level to round(cumulative share × 255) in place; with two levels at half
		/// each, the lower becomes 128 and the higher 255.
		/// </summary>
		private void HistogramEqualization(Bitmap pImage)
		{
			SortedList<byte, double> shares = new SortedList<byte, double>(); // W pierwszej kolejnosci Pr = n/N
			SortedList<byte, double> cumulative = new SortedList<byte, double>(); // W drugiej kolejnosci Sk = Sk + Sk-1
			byte b;
			int width = pImage.Width, height = pImage.Height, len = width * height, level;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Color c = pImage.GetPixel(x, y);
					b = c.R;
					if (shares.ContainsKey(b))
					{
						shares[b] += 1.0 / len;
						continue;
					}
					shares.Add(b, 1.0 / len);
				}
			}
			cumulative.Add(shares.Keys[0], shares.Values[0]);
			for (int i = 1; i < shares.Count; ++i)
			{
				// Keys are ascending in both lists, so index i - 1 is the previous level's running
				// sum.
				cumulative.Add(shares.Keys[i], shares.Values[i] + cumulative.Values[i - 1]);
			}
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					level = Convert.ToInt32(Math.Round(cumulative[pImage.GetPixel(x, y).R] * 255));
					pImage.SetPixel(x, y, Color.FromArgb(level, level, level));
				}
			}
		}

		private void SetFinal(FaceSettings pSet)
		{
			// Width puts Margin on each side of the DBE span between the eyes, and height is Top
			// above the eye line plus Bottom below it.
			Final = new Bitmap(pSet.Margin * 2 + pSet.DBE, pSet.Top + pSet.Bottom);
			Final.SetResolution(Original.HorizontalResolution, Original.VerticalResolution);
		}

		private int GetDistance2D(int x1, int y1, int x2, int y2)
		{
			var squareX = Math.Pow(x2 - x1, 2);
			var squareY = Math.Pow(y2 - y1, 2);

			// Rounds to the nearest pixel; for example, (0,0) to (3,4) gives 5.
			return Convert.ToInt32(Math.Sqrt(squareX + squareY));
		}

		private double RadianToDegree(double angle)
		{
			return angle * (180.0 / Math.PI);
		}

		public bool PartialEmptyTest()
		{
			return RightX == 0 || RightY == 0 || LeftX == 0 || LeftY == 0;
		}
	}
}
