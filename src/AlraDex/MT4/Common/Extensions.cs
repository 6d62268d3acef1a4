/*
 * Extension helpers for formatting prices and period labels, interpolating floats and colours, and
 * double buffering a user control.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace AlraDex.MT4.Common
{
	public static class Extensions
	{
		public static string PriceToString(this double price, int digits)
		{
			// Digits 5 builds "{0:F5}", so 1.385 prints as 1.38500 in the current culture.
			var formatText = "{0:F" + digits + "}";
			return string.Format(formatText, price);
		}

		//Converts integer minutes to 'M1' 'H1' etc string
		public static string ToPeriodText(this int minutes)
		{
			// Unlisted counts, such as 1440, return their plain number.
			var text = minutes.ToString();

			switch (minutes)
			{
				case 1:
					text = "M1";
					break;
				case 5:
					text = "M5";
					break;
				case 15:
					text = "M15";
					break;
				case 30:
					text = "M30";
					break;
				case 60:
					text = "H1";
					break;
				case 240:
					text = "H4";
					break;
			}

			return text;
		}

		/// <summary>
		/// amount is not clamped: 10 to 20 at 0.25 gives 12.5, and at 1.5 gives 25.
		/// </summary>
		public static float Lerp(this float start, float end, float amount)
		{
			var difference = end - start;
			var adjusted = difference * amount;
			return start + adjusted;
		}

		/// <summary>
		/// Red, green and blue are interpolated separately and truncated to bytes; alpha is not
		/// carried, so the result is opaque.
		/// </summary>
		public static Color Lerp(this Color colour, Color to, float amount)
		{
			// start colours as lerp-able floats
			float sr = colour.R, sg = colour.G, sb = colour.B;

			// end colours as lerp-able floats
			float er = to.R, eg = to.G, eb = to.B;

			// lerp the colours to get the difference
			byte r = (byte)Lerp(sr, er, amount),
				g = (byte)Lerp(sg, eg, amount),
				b = (byte)Lerp(sb, eb, amount);

			// return the new colour
			return Color.FromArgb(r, g, b);
		}

		//http://stackoverflow.com/questions/15641039/strange-flickering-of-bookmybarrenderer-winform
		public static void SetDoubleBuffered(this UserControl panel)
		{
			// DoubleBuffered is protected, so reflection with NonPublic is needed to set it.
			typeof(UserControl).InvokeMember("DoubleBuffered", BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null, panel, new object[] { true });
		}
	}
}
