// Stand-in for the Windows Runtime, for Linux: Windows.Storage over System.IO.
// A missing file fails with FileNotFoundException (HResult 0x80070002), a refused one with
// UnauthorizedAccessException (0x80070005), as System.IO raises them.
// Application URIs: ms-appx:///a/b (and ms-appx-web:///) is the file a/b under the app's base
// directory (AppContext.BaseDirectory); file:///path is that path.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage
{
	public enum FileAccessMode
	{
		Read = 0,
	}

	public sealed class StorageFile
	{
		private StorageFile(string path) { Path = path; }

		internal string Path { get; }

		public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path) =>
			AsyncInfo.Run(token => Task.Run(() => Open(path)));

		public static IAsyncOperation<StorageFile> GetFileFromApplicationUriAsync(Uri uri) =>
			AsyncInfo.Run(token => Task.Run(() =>
			{
				switch (uri.Scheme)
				{
					case "ms-appx":
					case "ms-appx-web":
						string relative = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
						return Open(System.IO.Path.Combine(AppContext.BaseDirectory, relative));
					case "file":
						return Open(uri.LocalPath);
					default:
						throw new ArgumentException("Not an application URI this stand-in knows: " + uri);
				}
			}));

		private static StorageFile Open(string path)
		{
			string fullPath = System.IO.Path.GetFullPath(path);
			if (!File.Exists(fullPath))
				throw new FileNotFoundException("The system cannot find the file specified.", fullPath);
			return new StorageFile(fullPath);
		}

		public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode) =>
			AsyncInfo.Run(token => Task.Run<IRandomAccessStream>(() => new RandomAccessStream(File.OpenRead(Path))));

		public IAsyncOperation<IRandomAccessStreamWithContentType> OpenReadAsync() =>
			AsyncInfo.Run(token => Task.Run<IRandomAccessStreamWithContentType>(() => new RandomAccessStream(File.OpenRead(Path))));
	}
}
