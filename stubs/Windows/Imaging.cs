// Stand-in for the Windows Runtime, for Linux: Windows.Graphics.Imaging over SkiaSharp.
// A decoder reads the whole stream from its start. Decoding with a given decoder id accepts only
// that format; this stand-in decodes BMP, PNG, JPEG and GIF (SkiaSharp has no TIFF or JPEG XR
// decoder, so those ids fail). Pixel data is BGRA, 8 bits a channel, scaled to the transform's
// size; EXIF orientation and colour management are not applied.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
	public enum BitmapPixelFormat
	{
		Bgra8 = 87,
	}

	public enum BitmapAlphaMode
	{
		Straight = 1,
	}

	public enum ExifOrientationMode
	{
		IgnoreExifOrientation = 0,
	}

	public enum ColorManagementMode
	{
		DoNotColorManage = 0,
	}

	public sealed class BitmapTransform
	{
		public uint ScaledWidth { get; set; }
		public uint ScaledHeight { get; set; }
	}

	public sealed class PixelDataProvider
	{
		private readonly byte[] _pixels;

		internal PixelDataProvider(byte[] pixels) { _pixels = pixels; }

		public byte[] DetachPixelData() => _pixels;
	}

	public sealed class SoftwareBitmap
	{
		internal SoftwareBitmap(SKBitmap bitmap) { Bitmap = bitmap; }

		internal SKBitmap Bitmap { get; }

		public int PixelWidth => Bitmap.Width;
		public int PixelHeight => Bitmap.Height;
	}

	public sealed class BitmapDecoder
	{
		public static Guid BmpDecoderId { get; } = new Guid("399e8556-5569-4a77-984f-396a731d7325");
		public static Guid PngDecoderId { get; } = new Guid("56c833ae-9c71-4a85-9021-62896a0b2443");
		public static Guid JpegDecoderId { get; } = new Guid("366c96da-3f59-44ab-837f-d4ec30bb8ad8");
		public static Guid GifDecoderId { get; } = new Guid("19897bf1-4ac1-4a01-b3d8-e2f323160f3b");
		public static Guid TiffDecoderId { get; } = new Guid("263164fa-db76-43c2-9d32-9ac0d494713c");
		public static Guid JpegXRDecoderId { get; } = new Guid("63d81ca6-f614-4f89-9330-6044c2afa6f5");

		private static readonly Dictionary<Guid, SKEncodedImageFormat> Formats = new Dictionary<Guid, SKEncodedImageFormat>
		{
			[BmpDecoderId] = SKEncodedImageFormat.Bmp,
			[PngDecoderId] = SKEncodedImageFormat.Png,
			[JpegDecoderId] = SKEncodedImageFormat.Jpeg,
			[GifDecoderId] = SKEncodedImageFormat.Gif,
		};

		private readonly byte[] _data;

		private BitmapDecoder(byte[] data, SKCodec codec)
		{
			_data = data;
			PixelWidth = (uint)codec.Info.Width;
			PixelHeight = (uint)codec.Info.Height;
		}

		public uint PixelWidth { get; }
		public uint PixelHeight { get; }

		public static IAsyncOperation<BitmapDecoder> CreateAsync(IRandomAccessStream stream) => Create(null, stream);

		public static IAsyncOperation<BitmapDecoder> CreateAsync(Guid decoderId, IRandomAccessStream stream) => Create(decoderId, stream);

		private static IAsyncOperation<BitmapDecoder> Create(Guid? decoderId, IRandomAccessStream stream) =>
			AsyncInfo.Run(token => Task.Run(() =>
			{
				byte[] data = RandomAccessStream.Of(stream).ReadAll();
				using (SKCodec codec = SKCodec.Create(new MemoryStream(data)))
				{
					if (codec == null)
						throw new InvalidDataException("The stream holds no image that can be decoded.");
					if (decoderId != null && !(Formats.TryGetValue(decoderId.Value, out SKEncodedImageFormat format) && format == codec.EncodedFormat))
						throw new InvalidDataException("The stream holds a " + codec.EncodedFormat + " image, which this decoder does not read.");
					return new BitmapDecoder(data, codec);
				}
			}));

		// The image as BGRA pixels with the given alpha type.
		internal static SKBitmap Decode(byte[] data, SKAlphaType alphaType)
		{
			using (SKCodec codec = SKCodec.Create(new MemoryStream(data)))
			{
				if (codec == null)
					throw new InvalidDataException("The stream holds no image that can be decoded.");
				return SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, alphaType));
			}
		}

		public IAsyncOperation<PixelDataProvider> GetPixelDataAsync(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode, BitmapTransform transform,
			ExifOrientationMode exifOrientationMode, ColorManagementMode colorManagementMode) =>
			AsyncInfo.Run(token => Task.Run(() =>
			{
				using (SKBitmap decoded = Decode(_data, SKAlphaType.Unpremul))
				{
					int width = transform.ScaledWidth > 0 ? (int)transform.ScaledWidth : decoded.Width;
					int height = transform.ScaledHeight > 0 ? (int)transform.ScaledHeight : decoded.Height;
					if (width == decoded.Width && height == decoded.Height)
						return new PixelDataProvider(decoded.Bytes);
					using (SKBitmap scaled = decoded.Resize(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Unpremul),
						new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None)))
					{
						return new PixelDataProvider(scaled.Bytes);
					}
				}
			}));

		public IAsyncOperation<SoftwareBitmap> GetSoftwareBitmapAsync() =>
			AsyncInfo.Run(token => Task.Run(() => new SoftwareBitmap(Decode(_data, SKAlphaType.Premul))));
	}

	/// <summary>
	/// Only the encoder ids are given here, with no CreateAsync or other way to encode, unlike
	/// Windows, where BitmapEncoder writes images in these formats.
	/// </summary>
	public sealed class BitmapEncoder
	{
		public static Guid BmpEncoderId { get; } = new Guid("4dc2b5c6-f552-4e8c-a40a-0a488e811708");
		public static Guid PngEncoderId { get; } = new Guid("3c66d2ff-97ad-4661-b852-5ae0465e3115");
		public static Guid JpegEncoderId { get; } = new Guid("625612d2-1924-484b-8c13-dff7226d8dcd");
		public static Guid GifEncoderId { get; } = new Guid("7d3b18b1-16ff-4680-9590-573bbdfc70b9");
		public static Guid TiffEncoderId { get; } = new Guid("6859e452-fd80-4c81-b0bd-553242bd0e61");
		public static Guid JpegXREncoderId { get; } = new Guid("074a091e-d76a-4b7a-842e-3fb588380f5e");
	}
}
