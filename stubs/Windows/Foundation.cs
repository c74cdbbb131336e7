// Stand-in for the Windows Runtime, for Linux: Windows.Foundation.
// The asynchronous action and operation types are thin wrappers over .NET tasks. They can be
// awaited directly (an instance GetAwaiter, so no extension-method `using` is needed) and turned
// into a Task with AsTask(); a cancel through AsTask(token) cancels the work underneath and the
// returned task ends with a TaskCanceledException.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Foundation
{
	public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

	/// <summary>
	/// Negative sizes are kept here; the Windows Runtime Size throws ArgumentOutOfRangeException
	/// for them.
	/// </summary>
	public struct Size
	{
		public Size(double width, double height) { Width = width; Height = height; }
		public double Width { get; set; }
		public double Height { get; set; }
	}

	/// <summary>
	/// This interface has no Cancel, Status, Completed or Close, which the Windows Runtime
	/// interface has.
	/// </summary>
	public interface IAsyncAction
	{
		TaskAwaiter GetAwaiter();
		Task AsTask();
		Task AsTask(CancellationToken cancellationToken);
	}

	public interface IAsyncOperation<TResult>
	{
		TaskAwaiter<TResult> GetAwaiter();
		Task<TResult> AsTask();
		Task<TResult> AsTask(CancellationToken cancellationToken);
	}

	// Runs the work at once with a token of its own, which a cancel through AsTask(token) fires.
	internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>, IAsyncAction
	{
		private readonly CancellationTokenSource _cts = new CancellationTokenSource();
		private readonly Task<TResult> _task;

		public AsyncOperation(Func<CancellationToken, Task<TResult>> work) { _task = work(_cts.Token); }

		public TaskAwaiter<TResult> GetAwaiter() => _task.GetAwaiter();
		public Task<TResult> AsTask() => _task;
		public Task<TResult> AsTask(CancellationToken cancellationToken) => Watch(cancellationToken);

		TaskAwaiter IAsyncAction.GetAwaiter() => ((Task)_task).GetAwaiter();
		Task IAsyncAction.AsTask() => _task;
		Task IAsyncAction.AsTask(CancellationToken cancellationToken) => Watch(cancellationToken);

		private async Task<TResult> Watch(CancellationToken cancellationToken)
		{
			try
			{
				return await _task.WaitAsync(cancellationToken);
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				_cts.Cancel();
				throw new TaskCanceledException();
			}
		}
	}

	internal static class AsyncInfo
	{
		public static IAsyncOperation<T> Run<T>(Func<CancellationToken, Task<T>> work) => new AsyncOperation<T>(work);
		public static IAsyncOperation<T> FromResult<T>(T result) => new AsyncOperation<T>(_ => Task.FromResult(result));
		public static IAsyncAction Run(Func<CancellationToken, Task> work) =>
			new AsyncOperation<bool>(async token => { await work(token); return true; });
	}
}
