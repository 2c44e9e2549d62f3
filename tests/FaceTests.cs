/*
 * Checks Face and FaceSettings against synthetic photos. Photo draws a dark dot at each given eye
 * on a light background, so after Format the tests can find where the eyes landed from dark pixels
 * and can read greying and equalizing from the background. Every frame comes from GoldenRatio with
 * DBE 100, which gives Top and Margin 31 and Bottom 162.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace FaceTool.Tests
{
	public class FaceTests
	{
		/// <summary>
		/// Not grey, so a background pixel with equal channels shows greying happened, and R stays
		/// far above the dark thresholds of 60 and 100.
		/// </summary>
		private static readonly Color Light = Color.FromArgb(200, 180, 160);

		/// <summary>
		/// A light picture with a dark 7 × 7 dot on each eye, at 96 dpi as Format needs under Mono.
		/// </summary>
		private static Face Photo(int pLeftX, int pLeftY, int pRightX, int pRightY)
		{
			Bitmap image = new Bitmap(400, 400);
			image.SetResolution(96, 96);
			using (Graphics g = Graphics.FromImage(image))
			{
				g.Clear(Light);
				// Offsetting by 3 centres each 7-pixel dot on its eye coordinate.
				g.FillRectangle(Brushes.Black, pLeftX - 3, pLeftY - 3, 7, 7);
				g.FillRectangle(Brushes.Black, pRightX - 3, pRightY - 3, 7, 7);
			}
			return new Face(image, "photo") { LeftX = pLeftX, LeftY = pLeftY, RightX = pRightX, RightY = pRightY };
		}

		private static FaceSettings GoldenRatio(bool pEqualize)
		{
			FaceSettings set = new FaceSettings { DBE = 100, Equalize = pEqualize };
			set.SetGoldenRatio();
			return set;
		}

		[Fact]
		public void LoadsFileNameAndPicture()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, "someone.png");
			using (Bitmap image = new Bitmap(40, 30))
			{
				image.Save(path);
			}

			Face face = new Face(path);

			Assert.Equal("someone", face.FileName);
			Assert.Equal(new Size(40, 30), face.Original.Size);
			face.Original.Dispose();
			Directory.Delete(dir, true);
		}

		[Fact]
		public void FormatGreysAndPlacesEyes()
		{
			Face face = Photo(150, 200, 250, 200);
			FaceSettings set = GoldenRatio(false);

			face.Format(set);

			// 162 is 31 + 100 + 31 and 193 is 31 + 162, from the golden-ratio frame values.
			Assert.Equal(new Size(162, 193), face.Final.Size);
			Assert.True(face.Final.GetPixel(set.Margin, set.Top).R < 60);
			Assert.True(face.Final.GetPixel(set.Margin + set.DBE, set.Top).R < 60);
			// Far from both eyes, so this is background.
			Color c = face.Final.GetPixel(5, 150);
			Assert.Equal(c.R, c.G);
			Assert.Equal(c.R, c.B);
			Assert.InRange(c.R, 150, 254);
		}

		/// <summary>
		/// The mean row of the dark pixels within 8 columns of pX, in the top half of the frame.
		/// </summary>
		private static double EyeRow(Bitmap pImage, int pX)
		{
			double sum = 0;
			int count = 0;
			for (int y = 0; y < pImage.Height / 2; y++)
			{
				for (int x = pX - 8; x <= pX + 8; x++)
				{
					if (pImage.GetPixel(x, y).R < 100)
					{
						sum += y;
						count++;
					}
				}
			}
			// With no dark pixel the division is 0.0 / 0, giving NaN, which fails any InRange.
			return sum / count;
		}

		[Fact]
		public void FormatLevelsEyesTiltedEitherWay()
		{
			FaceSettings set = GoldenRatio(false);
			// 160 px apart at 30 degrees below and above the left eye.
			foreach (int rightY in new[] { 280, 120 })
			{
				// Format has to rotate these eyes level and scale their 160 px gap to DBE for both
				// asserts to pass.
				Face face = Photo(100, 200, 239, rightY);

				face.Format(set);

				Assert.InRange(EyeRow(face.Final, set.Margin), set.Top - 1, set.Top + 1);
				Assert.InRange(EyeRow(face.Final, set.Margin + set.DBE), set.Top - 1, set.Top + 1);
			}
		}

		[Fact]
		public void EqualizeStretchesBackgroundToWhite()
		{
			Face face = Photo(150, 200, 250, 200);

			face.Format(GoldenRatio(true));

			// Without equalizing, the same pixel stays below 255.
			Assert.Equal(255, face.Final.GetPixel(5, 150).R);
		}

		[Fact]
		public void GoldenRatioDerivesFrame()
		{
			FaceSettings set = GoldenRatio(false);

			Assert.Equal(162, set.Bottom);
			Assert.Equal(31, set.Top);
			Assert.Equal(31, set.Margin);
		}

		[Fact]
		public void PartialEmptyTestsTellMissingValues()
		{
			// RightY left at 0 counts as missing.
			Face face = new Face(new Bitmap(1, 1), "x") { LeftX = 1, LeftY = 2, RightX = 3 };
			Assert.True(face.PartialEmptyTest());
			face.RightY = 4;
			Assert.False(face.PartialEmptyTest());

			FaceSettings set = new FaceSettings();
			Assert.True(set.PartialEmptyTest());
			set.DBE = 100;
			set.SetGoldenRatio();
			Assert.False(set.PartialEmptyTest());
		}
	}
}
