/*
 * Adapts the native MPosControllerScanner to the plugin's scanner and device interfaces, passing
 * open, close, mode, interface, transaction and direct I/O calls through and returning each native
 * long result cast to int. A successful open starts a background loop that polls the native
 * controller once a second and raises dataEvent with any non-empty bytes it returns. Closing
 * cancels that loop and waits for it to finish before the native service is closed. _dataEventCts
 * and _dataEventTask together describe the one running loop and are reset to null whenever it
 * stops.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

using Com.Bixolon.Mpos;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
	internal class MPosDeviceScannerImplementation : Abstractions.MPosControllerScanner, Abstractions.MPosControllerDevices
	{
		/// <summary>
		/// Holds the running poll loop; null means no loop, which lets CancelPrinterdataEventTask
		/// skip the wait.
		/// </summary>
		private Task _dataEventTask = null;
		private CancellationTokenSource _dataEventCts = null;

		/// <summary>
		/// Created once in the constructor and not reassigned by this class, so the null checks
		/// below only matter if outside code clears this public field.
		/// </summary>
		public Com.Bixolon.Mpos.MPosControllerScanner mPosScanner;

		/// <summary>
		/// These properties are set only by the constructor and the shown methods never change
		/// them, so IsOpen stays false; isOpen() is what reports the controller's real state.
		/// </summary>
		public int DeviceID { get; private set; }
		public MPosDeviceType DeviceType { get; private set; }
		public MPosInterfaceType InterfaceType { get; private set; }
		public bool IsOpen { get; private set; }
		public MPosCommandMode CommandMode { get; private set; }
		public string ConnectionString { get; private set; }
		public IMPosConnection MPosConnection { get; private set; }

		/// <summary>
		/// Raised from a thread-pool thread by the poll loop, so handlers that touch UI need to
		/// marshal back themselves.
		/// </summary>
		public event Action<byte[]> dataEvent;
		public event Action<uint> statusUpdateEvent;

		public MPosDeviceScannerImplementation(MPosDeviceType deviceType)
		{
			IsOpen = false;
			DeviceID = -1;
			DeviceType = deviceType;
			InterfaceType = MPosInterfaceType.InterfaceTypeNone;
			ConnectionString = "";
			MPosConnection = null;

			mPosScanner = new Com.Bixolon.Mpos.MPosControllerScanner();
		}

		public async Task<int> openService(int deviceId, uint timeout = 10)
		{
			MPosDebug.WriteLine("MPosDeviceScannerImplementation openService : START");

			// Stays 0 when the native controller is missing, so that case returns 0 without any
			// native call.
			long result = 0;

			if (mPosScanner != null)
			{
				try
				{
					result = mPosScanner.OpenService(deviceId, (int)timeout, global::Android.App.Application.Context);
				}
				catch (Exception ex)
				{
					MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
					// Any exception from the native open is turned into MPOS_FAIL_CONNECT instead
					// of reaching the caller.
					result = Abstractions.MPosResult.MPOS_FAIL_CONNECT;
				}

				MPosDebug.WriteLine("MPosDeviceScannerImplementation openService : END");

				// Polling starts only after a successful open, so a failed open leaves no
				// background loop.
				if (result == Abstractions.MPosResult.MPOS_SUCCESS)
				{
					enableDataEvent(true);
				}
			}
			else
			{
				MPosDebug.WriteLine("mPosScanner == null");
			}

			return (int)result;
		}

		public async Task<int> openService(uint timeout = 10)
		{
			MPosDebug.WriteLine("MPosDeviceScannerImplementation openService : START");

			long result = 0;

			if (mPosScanner != null)
			{
				try
				{
					result = mPosScanner.OpenService(global::Android.App.Application.Context);
				}
				catch (Exception ex)
				{
					MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
					result = Abstractions.MPosResult.MPOS_FAIL_CONNECT;
				}

				MPosDebug.WriteLine("MPosDeviceScannerImplementation openService : END");

				if (result == Abstractions.MPosResult.MPOS_SUCCESS)
				{
					enableDataEvent(true);
				}
			}
			else
			{
				MPosDebug.WriteLine("mPosScanner == null");
			}

			return (int)result;
		}

		/// <summary>
		/// Stops any running loop before starting a new one when enable is true, so a repeated open
		/// replaces the loop rather than adding a second poller on the same controller.
		/// </summary>
		private async void enableDataEvent(bool enable)
		{
			try
			{
				CancelPrinterdataEventTask();
			}
			catch (Exception ex)
			{
				MPosDebug.WriteLine("MPosDeviceScannerImplementation enableDataEvent : ex = " + ex.Message);
			}

			if (enable)
			{
				MPosDebug.WriteLine("MPosDeviceScannerImplementation enableDataEvent : START");

				_dataEventCts = new CancellationTokenSource();
				// Task.Run unwraps the async loop, so _dataEventTask completes only when the loop
				// itself returns, which the later Wait relies on.
				_dataEventTask = Task.Run(() => PrinterdataEventTask(_dataEventCts.Token));
			}
		}

		/// <summary>
		/// Blocks the caller until the loop exits. Task.Delay is not given the token, so a cancel
		/// issued 200 ms into the one-second pause still waits about 800 ms plus the poll that
		/// follows before the loop sees the flag.
		/// </summary>
		private void CancelPrinterdataEventTask()
		{
			MPosDebug.WriteLine("MPosDeviceScannerImplementation CancelPrinterdataEventTask : START");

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
				MPosDebug.WriteLine("MPosDeviceScannerImplementation CancelPrinterdataEventTask : ex = " + ex.Message);
			}
			finally
			{
				// Cleared even when Wait throws, so the next enableDataEvent starts from a state
				// with no loop recorded.
				_dataEventCts = null;
				_dataEventTask = null;
			}

			MPosDebug.WriteLine("MPosDeviceScannerImplementation CancelPrinterdataEventTask : END");
		}

		private async Task PrinterdataEventTask(CancellationToken token)
		{
			MPosDebug.WriteLine("MPosDeviceScannerImplementation dataEvent : START");

			try
			{
				// A do-while, so every started loop polls at least once, and cancellation is
				// checked only after a full delay-and-poll pass.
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

				MPosDebug.WriteLine("MPosDeviceScannerImplementation printer dataEvent : token.IsCancellationRequested");
			}
			catch (Exception ex)
			{
				// An exception from the native read or from a dataEvent handler ends polling until
				// the service is opened again.
				MPosDebug.WriteLine("MPosDeviceScannerImplementation dataEvent : ex = " + ex.Message);
			}


			MPosDebug.WriteLine("MPosDeviceScannerImplementation dataEvent : END");
		}
		
		public async Task<int> closeService(uint closeTimeout = 0)
		{
			MPosDebug.WriteLine("MPosDeviceScannerImplementation closeService : START");

			long result = 0;

			try
			{
				if (mPosScanner != null)
				{
					// The loop is stopped first so no poll reads from a closed controller; this
					// call blocks until the loop has exited.
					enableDataEvent(false);

					result = mPosScanner.CloseService((int)closeTimeout);
				}
				else
				{
					MPosDebug.WriteLine("mPosScanner == null");
				}
			}
			catch (Exception ex)
			{
				MPosDebug.WriteLine("MPosDeviceScannerImplementation CloseService : ex = " + ex.Message);
				// Exceptions from the native close are reported as MPOS_FAIL_CLOSE.
				result = Abstractions.MPosResult.MPOS_FAIL_CLOSE;
			}

			MPosDebug.WriteLine("MPosDeviceScannerImplementation CloseService : END");

			return (int)result;
		}

		/// <summary>
		/// Queries the native controller on every call instead of the IsOpen property.
		/// </summary>
		public bool isOpen()
		{
			MPosDebug.WriteLine("MPosDeviceScannerImplementation isOpen : START");

			bool isOpen = false;

			if (mPosScanner != null)
			{
				isOpen = mPosScanner.IsOpen;
			}
			else
			{
				MPosDebug.WriteLine("mPosScanner == null");
			}

			MPosDebug.WriteLine("MPosDeviceScannerImplementation isOpen : END");

			return isOpen;
		}

		public int selectCommandMode(int commandMode)
		{
			MPosDebug.WriteLine("MPosDeviceScannerImplementation selectCommandMode : START");

			MPosDebug.WriteLine("commandMode : " + commandMode);

			long result = 0;

			if (mPosScanner != null)
			{
				result = mPosScanner.SelectCommandMode(commandMode);
			}
			else
			{
				MPosDebug.WriteLine("mPosScanner == null");
			}

			MPosDebug.WriteLine("MPosDeviceScannerImplementation selectCommandMode : END");

			return (int)result;
		}

		public int selectInterface(int interfaceType, string address)
		{
			MPosDebug.WriteLine("MPosDeviceScannerImplementation selectInterface : START");

			MPosDebug.WriteLine("interfaceType : " + interfaceType + " , address : " + address);

			long result = 0;

			if (mPosScanner != null)
			{
				result = mPosScanner.SelectInterface(interfaceType, address);
			}
			else
			{
				MPosDebug.WriteLine("mPosScanner == null");
			}

			MPosDebug.WriteLine("MPosDeviceScannerImplementation selectInterface : END");

			return (int)result;
		}

		public async Task<int> setTransaction(int transactionMode)
		{
			long result = 0;

			if (mPosScanner != null)
			{
				result = mPosScanner.SetTransaction(transactionMode);
			}

			return (int)result;
		}

		public async Task<int> directIO(byte[] data)
		{
			long result = 0;

			if (mPosScanner != null)
			{
				result = mPosScanner.DirectIO(data);
			}

			return (int)result;
		}

		/// <summary>
		/// Has no await, so it runs synchronously; null and empty arrays both become null, so the
		/// loop raises dataEvent only when bytes arrived.
		/// </summary>
		private async Task<byte[]> getOccuredData()
		{
			if (mPosScanner != null)
			{
				byte[] occuredData = mPosScanner.GetOccuredData();

				if (occuredData != null && occuredData.Length > 0)
				{
					return occuredData;
				}
			}

			return null;
		}
	}
}
