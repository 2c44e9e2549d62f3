/*
 * Holds the target eye distance and the crop sizes around the eyes for Face.Format, with an option
 * to derive the sizes from the golden ratio.
 */
using System;

namespace FaceTool
{
	public class FaceSettings
	{
		private const double PHI = 1.61803; //liczba złotego podziału

		public int DBE { get; set; } //distance between eyes
		public int Top { get; set; }
		public int Bottom { get; set; }
		public int Margin { get; set; }
		public bool Equalize { get; set; }

		public void SetGoldenRatio()
		{
			// For DBE 100, this gives Bottom 162 and Top = Margin = 31.
			Bottom = (int)Math.Round(DBE * PHI);
			Top = Margin = (int)Math.Round(DBE / (2 * PHI), 0);
		}

		public bool PartialEmptyTest()
		{
			return Top == 0 || Bottom == 0 || Margin == 0;
		}
	}
}
