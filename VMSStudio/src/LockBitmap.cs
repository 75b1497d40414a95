/*
 * Keeps a Bitmap reference, with Width and Height set only inside this assembly.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace VMSStudio
{
	class LockBitmap
	{
		Bitmap bmp;

		public LockBitmap (Bitmap bmp)
		{
			this.bmp = bmp;
		}

		public int Height { get; internal set; }
		public int Width { get; internal set; }
	}
}
