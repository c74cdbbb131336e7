// Stand-in for the Windows Runtime, for Linux: Windows.Data.Pdf over PDFtoImage (PDFium + SkiaSharp).
// A page's Size is in pixels at 96 per inch; RenderToStreamAsync writes a PNG of the page at
// that size, or at the DestinationWidth asked for with the height in proportion.
using System;
using System.IO;
using System.Threading.Tasks;
using PDFtoImage;
using SkiaSharp;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Windows.Data.Pdf
{
	/// <summary>
	/// Only DestinationWidth is offered here; the Windows Runtime options also take a height, a
	/// source rectangle and a background colour.
	/// </summary>
	public sealed class PdfPageRenderOptions
	{
		public uint DestinationWidth { get; set; }
	}

	public sealed class PdfDocument
	{
		private readonly byte[] _pdf;

		private PdfDocument(byte[] pdf)
		{
			_pdf = pdf;
			PageCount = (uint)Conversion.GetPageCount(pdf);
		}

		public uint PageCount { get; }

		public static IAsyncOperation<PdfDocument> LoadFromFileAsync(StorageFile file) =>
			AsyncInfo.Run(token => Task.Run(() => new PdfDocument(File.ReadAllBytes(file.Path))));

		public static IAsyncOperation<PdfDocument> LoadFromStreamAsync(IRandomAccessStream inputStream) =>
			AsyncInfo.Run(token => Task.Run(() => new PdfDocument(RandomAccessStream.Of(inputStream).ReadAll())));

		public PdfPage GetPage(uint pageIndex) => new PdfPage(_pdf, (int)pageIndex);
	}

	public sealed class PdfPage : IDisposable
	{
		private const int Dpi = 96;
		private readonly byte[] _pdf;
		private readonly int _index;

		internal PdfPage(byte[] pdf, int index)
		{
			_pdf = pdf;
			_index = index;
			var points = Conversion.GetPageSize(pdf, index);
			Size = new Size(points.Width * Dpi / 72.0, points.Height * Dpi / 72.0);
		}

		public Size Size { get; }

		// The page holds no native resource here: each render reads the document's bytes.
		public void Dispose() { }

		public IAsyncAction RenderToStreamAsync(IRandomAccessStream outputStream) =>
			RenderToStreamAsync(outputStream, new PdfPageRenderOptions());

		public IAsyncAction RenderToStreamAsync(IRandomAccessStream outputStream, PdfPageRenderOptions options) =>
			AsyncInfo.Run(token => Task.Run(() =>
			{
				var render = new RenderOptions
				{
					Dpi = Dpi,
					Width = options.DestinationWidth > 0 ? (int)options.DestinationWidth : null,
					WithAspectRatio = options.DestinationWidth > 0,
				};
				using (SKBitmap page = Conversion.ToImage(_pdf, _index, null, render))
				using (SKData png = page.Encode(SKEncodedImageFormat.Png, 100))
				{
					png.SaveTo(RandomAccessStream.Of(outputStream).Stream);
				}
			}));
	}
}
