// Stand-in for the Windows Runtime, for Linux: Windows.UI.Xaml.Media.Imaging.
// A WriteableBitmap is a BGRA (premultiplied) pixel buffer; SetSourceAsync decodes an image
// stream into it with SkiaSharp, taking the image's size. A BitmapImage only names its source.
using System;
using System.Threading.Tasks;
using SkiaSharp;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace Windows.UI.Xaml.Media.Imaging
{
	public sealed class WriteableBitmap
	{
		public WriteableBitmap(int pixelWidth, int pixelHeight)
		{
			PixelWidth = pixelWidth;
			PixelHeight = pixelHeight;
			PixelBuffer = new ByteBuffer(new byte[pixelWidth * pixelHeight * 4], (uint)(pixelWidth * pixelHeight * 4));
		}

		public int PixelWidth { get; private set; }
		public int PixelHeight { get; private set; }
		public IBuffer PixelBuffer { get; private set; }

		public IAsyncAction SetSourceAsync(IRandomAccessStream streamSource) =>
			AsyncInfo.Run(token => Task.Run(() =>
			{
				byte[] data = RandomAccessStream.Of(streamSource).ReadAll();
				using (SKBitmap bitmap = BitmapDecoder.Decode(data, SKAlphaType.Premul))
				{
					PixelWidth = bitmap.Width;
					PixelHeight = bitmap.Height;
					PixelBuffer = new ByteBuffer(bitmap.Bytes, (uint)bitmap.ByteCount);
				}
			}));
	}

	public sealed class BitmapImage
	{
		public BitmapImage(Uri uriSource) { UriSource = uriSource; }

		public Uri UriSource { get; }
	}
}
