/*
 * Wraps the native MPosControllerUSBSerial behind the plugin's USB-serial and device interfaces,
 * forwarding open, close, command mode, interface selection, transaction and direct I/O calls and
 * returning each native long result as an int. When an open succeeds, a background task polls the
 * native controller every second and raises dataEvent for each non-empty block of bytes.
 * closeService first cancels that task and blocks until it ends, then closes the native service.
 * The task and its cancellation source are kept in two fields that are set together on start and
 * cleared together on stop.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

using Com.Bixolon.Mpos;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
	internal class MPosDeviceUSBSerialImplementation : Abstractions.MPosControllerUSBSerial, Abstractions.MPosControllerDevices
	{
		public int DeviceID { get; private set; }
		public MPosDeviceType DeviceType { get; private set; }
		public MPosInterfaceType InterfaceType { get; private set; }
		/// <summary>
		/// Assigned only in the constructor, so IsOpen stays false; isOpen() asks the native
		/// controller instead.
		/// </summary>
		public bool IsOpen { get; private set; }
		public MPosCommandMode CommandMode { get; private set; }
		public string ConnectionString { get; private set; }
		public IMPosConnection MPosConnection { get; private set; }

		/// <summary>
		/// Invoked on a thread-pool thread by the poll loop, so UI work in handlers must be
		/// marshalled back by the handler.
		/// </summary>
		public event Action<byte[]> dataEvent;
		public event Action<uint> statusUpdateEvent;

		/// <summary>
		/// Built once by the constructor and never replaced by this class; the null checks guard
		/// only against outside code clearing this public field.
		/// </summary>
		public Com.Bixolon.Mpos.MPosControllerUSBSerial mPosUSBSerial;

		/// <summary>
		/// Non-null only while a poll loop is running or has not yet been stopped.
		/// </summary>
		private Task _dataEventTask = null;
		private CancellationTokenSource _dataEventCts = null;

		public MPosDeviceUSBSerialImplementation(MPosDeviceType deviceType)
		{
			IsOpen = false;
			DeviceID = -1;
			DeviceType = deviceType;
			InterfaceType = MPosInterfaceType.InterfaceTypeNone;
			ConnectionString = "";
			MPosConnection = null;

			mPosUSBSerial = new Com.Bixolon.Mpos.MPosControllerUSBSerial();
		}

		public async Task<int> openService(int deviceId, uint timeout = 10)
		{
			MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation openService : START");

			// Left at 0 if the native controller is missing, so that path returns 0 with no native
			// call made.
			long result = 0;

			if (mPosUSBSerial != null)
			{
				try
				{
                    result = mPosUSBSerial.OpenService(deviceId, (int)timeout, global::Android.App.Application.Context);
				}
				catch (Exception ex)
				{
					MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
					// A thrown exception from the native open becomes MPOS_FAIL_CONNECT rather
					// than escaping to the caller.
					result = Abstractions.MPosResult.MPOS_FAIL_CONNECT;
				}

				MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation openService : END");

				// Only a successful open starts polling, so a failed open leaves no background
				// task.
				if (result == Abstractions.MPosResult.MPOS_SUCCESS)
				{
					enableDataEvent(true);
				}
			}
			else
			{
				MPosDebug.WriteLine("mPosUSBSerial == null");
			}

			return (int)result;
		}

		public async Task<int> openService(uint timeout = 10)
		{
			MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation openService : START");

			long result = 0;

			if (mPosUSBSerial != null)
			{
				try
				{
					result = mPosUSBSerial.OpenService(global::Android.App.Application.Context);
				}
				catch (Exception ex)
				{
					MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
					result = Abstractions.MPosResult.MPOS_FAIL_CONNECT;
				}

				MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation openService : END");

				if (result == Abstractions.MPosResult.MPOS_SUCCESS)
				{
					enableDataEvent(true);
				}
			}
			else
			{
				MPosDebug.WriteLine("mPosUSBSerial == null");
			}

			return (int)result;
		}

		public async Task<int> closeService(uint closeTimeout = 0)
		{
			MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation closeService : START");

			long result = 0;

			try
			{
				if (mPosUSBSerial != null)
				{
					// Polling is stopped before the native close, so no poll runs against a closed
					// port; this blocks until the loop has ended.
					enableDataEvent(false);

					result = mPosUSBSerial.CloseService((int)closeTimeout);
				}
				else
				{
					MPosDebug.WriteLine("mPosUSBSerial == null");
				}
			}
			catch (Exception ex)
			{
				MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation CloseService : ex = " + ex.Message);
				// Exceptions from the native close are returned as MPOS_FAIL_CLOSE.
				result = Abstractions.MPosResult.MPOS_FAIL_CLOSE;
			}

			MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation CloseService : END");

			return (int)result;
		}

		/// <summary>
		/// Always tears down any existing loop first, then starts a fresh one only when enable is
		/// true, so calling it again after an open replaces the poller instead of running two.
		/// </summary>
		private async void enableDataEvent(bool enable)
		{
			try
			{
				CancelPrinterdataEventTask();
			}
			catch (Exception ex)
			{
				MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation enableDataEvent : ex = " + ex.Message);
			}

			if (enable)
			{
				MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation enableDataEvent : START");

				_dataEventCts = new CancellationTokenSource();
				// Task.Run returns a task that finishes when the async loop returns, which is what
				// CancelPrinterdataEventTask waits on.
				_dataEventTask = Task.Run(() => PrinterdataEventTask(_dataEventCts.Token));
			}
		}

		/// <summary>
		/// Cancels, then blocks until the loop returns. Because Task.Delay ignores the token, a
		/// cancel 300 ms into the pause still waits roughly 700 ms plus one more poll before the
		/// loop checks the flag.
		/// </summary>
		private void CancelPrinterdataEventTask()
		{
			MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation CancelPrinterdataEventTask : START");

			try
			{
				if (_dataEventCts != null)
				{
					_dataEventCts.Cancel();
				}

				if (_dataEventTask != null)
				{
					_dataEventTask.Wait();
				}
			}
			catch (Exception ex)
			{
				MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation CancelPrinterdataEventTask : ex = " + ex.Message);
            }
			finally
			{
				// Reset in finally so a failed Wait still leaves no stale loop for the next start
				// to wait on.
				_dataEventCts = null;
				_dataEventTask = null;
			}

			MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation CancelPrinterdataEventTask : END");
		}

		private async Task PrinterdataEventTask(CancellationToken token)
		{
			MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation dataEvent : START");

			try
			{
				// Checked at the bottom, so the loop always polls once after starting and notices
				// cancellation only after completing a delay and a poll.
				do
				{
					await Task.Delay(1000);

					byte[] data = await getOccuredData();

					if (data != null)
					{
						dataEvent?.Invoke(data);
					}
				}
				while (!token.IsCancellationRequested);

				MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation printer dataEvent : token.IsCancellationRequested");
			}
			catch (Exception ex)
			{
				// A failure in the native read or in a dataEvent handler stops polling until the
				// service is reopened.
				MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation dataEvent : ex = " + ex.Message);
			}

			MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation dataEvent : END");
		}

		public bool isOpen()
		{
			MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation isOpen : START");

			bool isOpen = false;

			if (mPosUSBSerial != null)
			{
				// Reads the native controller's state each call rather than the IsOpen property.
				isOpen = mPosUSBSerial.IsOpen;
			}
			else
			{
				MPosDebug.WriteLine("mPosUSBSerial == null");
			}

			MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation isOpen : END");

			return isOpen;
		}

		public int selectCommandMode(int commandMode)
		{
			MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation selectCommandMode : START");

			MPosDebug.WriteLine("commandMode : " + commandMode);

			long result = 0;

			if (mPosUSBSerial != null)
			{
				result = mPosUSBSerial.SelectCommandMode(commandMode);
			}
			else
			{
				MPosDebug.WriteLine("mPosUSBSerial == null");
			}

			MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation selectCommandMode : END");

			return (int)result;
		}

		public int selectInterface(int interfaceType, string address)
		{
			MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation selectInterface : START");

			MPosDebug.WriteLine("interfaceType : " + interfaceType + " , address : " + address);

			long result = 0;

			if (mPosUSBSerial != null)
			{
				result = mPosUSBSerial.SelectInterface(interfaceType, address);
			}
			else
			{
				MPosDebug.WriteLine("mPosUSBSerial == null");
			}

			MPosDebug.WriteLine("MPosDeviceUSBSerialImplementation selectInterface : END");

			return (int)result;
		}

		public async Task<int> setTransaction(int transactionMode)
		{
			long result = 0;

			if (mPosUSBSerial != null)
			{
				result = mPosUSBSerial.SetTransaction(transactionMode);
			}

			return (int)result;
		}

		public async Task<int> directIO(byte[] data)
		{
			long result = 0;

			if (mPosUSBSerial != null)
			{
				result = mPosUSBSerial.DirectIO(data);
			}

			return (int)result;
		}

		/// <summary>
		/// Runs synchronously despite being async; null and empty reads both return null, so
		/// dataEvent fires only with actual bytes.
		/// </summary>
		private async Task<byte[]> getOccuredData()
		{
			if (mPosUSBSerial != null)
			{
				byte[] occuredData = mPosUSBSerial.GetOccuredData();

				if (occuredData != null && occuredData.Length > 0)
				{
					return occuredData;
				}
			}

			return null;
		}
	}
}
