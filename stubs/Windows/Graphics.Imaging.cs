// Stand-in for the Windows Runtime image decoder (Windows.Graphics.Imaging), which exists only on
// Windows: it decodes the stream's bytes with System.Drawing into a 32-bit premultiplied bitmap.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
	public enum BitmapPixelFormat
	{
		Bgra8,
	}

	public enum BitmapAlphaMode
	{
		Premultiplied,
	}

	public class SoftwareBitmap
	{
		internal Bitmap bitmap;
	}

	public class BitmapDecoder
	{
		byte[] data;

		public static Task<BitmapDecoder> CreateAsync(IRandomAccessStream stream)
		{
			return Task.FromResult(new BitmapDecoder { data = ((InMemoryRandomAccessStream)stream).data.ToArray() });
		}

		public Task<SoftwareBitmap> GetSoftwareBitmapAsync(BitmapPixelFormat format, BitmapAlphaMode alphaMode)
		{
			using (var image = new Bitmap(new MemoryStream(this.data)))
			{
				var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppPArgb);
				using (var g = System.Drawing.Graphics.FromImage(bitmap))
				{
					g.DrawImage(image, 0, 0, image.Width, image.Height);
				}
				return Task.FromResult(new SoftwareBitmap { bitmap = bitmap });
			}
		}
	}
}
