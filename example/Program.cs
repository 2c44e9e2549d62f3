/*
 * Formats one photo from command-line values: builds a Face and golden-ratio settings with
 * equalizing, rejects missing or zero values with exit code 1, then saves the result as PNG and
 * prints its size.
 */
using System;
using System.Drawing.Imaging;

namespace FaceTool.Example
{
	/// <summary>
	/// Formats one photo: Program photo LeftX LeftY RightX RightY DBE
	/// </summary>
	public static class Program
	{
		public static int Main(string[] pArgs)
		{
			Face face = new Face(pArgs[0])
			{
				LeftX = int.Parse(pArgs[1]),
				LeftY = int.Parse(pArgs[2]),
				RightX = int.Parse(pArgs[3]),
				RightY = int.Parse(pArgs[4])
			};
			FaceSettings set = new FaceSettings { DBE = int.Parse(pArgs[5]), Equalize = true };
			// Must follow setting DBE, since the frame is derived from it.
			set.SetGoldenRatio();
			if (face.PartialEmptyTest() || set.PartialEmptyTest())
			{
				Console.Error.WriteLine("Eye coordinates and DBE must all be set and not 0.");
				return 1;
			}

			face.Format(set);
			string name = face.FileName + ".face.png";
			face.Final.Save(name, ImageFormat.Png);
			Console.WriteLine("{0}: {1} x {2}", name, face.Final.Width, face.Final.Height);
			return 0;
		}
	}
}
