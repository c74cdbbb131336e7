// Stand-in for the Windows Runtime, for Linux: Windows.ApplicationModel.Core and Windows.UI.Core.
// There is no UI thread here: the main view's dispatcher runs each callback at once, on the
// calling thread, and the action it returns is already complete (or failed with the callback's
// exception).
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Core;

namespace Windows.UI.Core
{
	public delegate void DispatchedHandler();

	public enum CoreDispatcherPriority
	{
		Normal = 0,
	}

	public sealed class CoreDispatcher
	{
		internal CoreDispatcher() { }

		public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback) =>
			AsyncInfo.Run(token =>
			{
				try
				{
					agileCallback();
					return Task.CompletedTask;
				}
				catch (Exception e)
				{
					return Task.FromException(e);
				}
			});
	}

	public sealed class CoreWindow
	{
		internal CoreWindow() { }

		public CoreDispatcher Dispatcher { get; } = new CoreDispatcher();
	}
}

namespace Windows.ApplicationModel.Core
{
	public sealed class CoreApplicationView
	{
		internal CoreApplicationView() { }

		public CoreWindow CoreWindow { get; } = new CoreWindow();
	}

	public static class CoreApplication
	{
		public static CoreApplicationView MainView { get; } = new CoreApplicationView();
	}
}
