/*
 * Manages one socket connection to a POS device over Ethernet or Wi-Fi (TCP, default port 9100) or
 * Bluetooth RFCOMM, and carries traffic for several device ids over it. openAsync parses the
 * connection info and connects under a process-wide semaphore. startReadTask then sends a start
 * command and launches a background loop that keeps calling readAsync and reconnects whenever
 * _IsConnected drops. Incoming bytes go to an MPosDataParser, which calls back into the two queue
 * handlers here; they raise the status, data and device-list events and keep a sorted list of
 * attached device ids. Outgoing data is either held in _DataStored while page or transaction mode
 * is on, or framed per device id and written in chunks of up to 1024 bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using Plugin.BravoRia.Abstractions;
using System.Linq;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;


namespace Plugin.BravoRia
{
	internal class MPosConnectionImplementation : IMPosConnection
	{
		/// <summary>
		/// Static, so every instance shares it: the connect in openAsync and the teardown in
		/// closeSocket are serialized across all connections in the process, not just this one.
		/// </summary>
		private static SemaphoreSlim _SocketSemaphore = new SemaphoreSlim(1, 1);
		private string _DebugId = null;
		private MPosDeviceType _DeviceType { get; set; }
		public MPosDataParser _DataParser { get; private set; } = null;
		public MPosInterfaceType _ConnectionType { get; private set; }
		/// <summary>
		/// The constructor overwrites this default; the mode selects both the parser type and the
		/// per-chunk framing used in writeSocketAsync.
		/// </summary>
		public MPosCommandMode _CommandMode { get; set; } = MPosCommandMode.MPOS_COMMAND_MODE_BGATE;
		private string _HostAddress { get; set; }
		private string _ServiceName { get; set; }

		public string _ConnectionInfo { get; set; } = null;
		private StreamSocket _Streamsocket { get; set; } = null;
		private bool _IsConnected { get; set; } = false;
		/// <summary>
		/// Ids from the last plug-and-play report (device id 255 in onNormalDataQueueUpdateEvent),
		/// stored in ascending order, so First() is always the lowest id.
		/// </summary>
		private List<int> _DeviceIdList = new List<int>();
		private bool _WritingInProgress { get; set; } = false;
		private event Action<int[]> _DevListUpdateEvent = null;
		private event Action<int, byte[]> _StatusUpdateEvent = null;
		private event Action<int, byte[]> _DataEvent = null;
		private event Action _DisconnectedEvent = null;
		private event Action _ConnectedEvent = null;

		/// <summary>
		/// Handle and token of the background read loop started by startReadTask; cancelAllTasks
		/// cancels the token and clears both fields.
		/// </summary>
		private Task _StatusEventTask = null;
		private CancellationTokenSource _StatusEventCts = null;
		/// <summary>
		/// When this or _TransactionModeInOut is true, writeAsync with storeData appends to
		/// _DataStored instead of sending, and clearBufferStored later sends the accumulated bytes
		/// in one go.
		/// </summary>
		public bool _PageModeInOut { get; set; } = false;
		public bool _TransactionModeInOut { get; set; } = false;
		/// <summary>
		/// Only the BGATE and DIRECT modes create a parser; any other commandMode value leaves
		/// _DataParser null. Both parsers receive the status and normal queue handlers below as
		/// callbacks, which is the only route by which parsed input reaches this class's events. A
		/// null or empty connectionInfo leaves _ConnectionInfo null.
		/// </summary>
		public MPosConnectionImplementation(MPosInterfaceType connectionType, string connectionInfo, int commandMode )
		{
			_DebugId = DebugHelper.GetId(this);

			this._ConnectionType = connectionType;
			this._CommandMode = (MPosCommandMode)commandMode;

			if (!string.IsNullOrEmpty(connectionInfo))
			{
				this._ConnectionInfo = connectionInfo;
			}

			switch ((MPosCommandMode)commandMode)
			{
				case MPosCommandMode.MPOS_COMMAND_MODE_BGATE:
					this._DataParser = new MPosBgateDataParser(this.onStatusDataQueueUpdateEvent, this.onNormalDataQueueUpdateEvent);
					break;
				case MPosCommandMode.MPOS_COMMAND_MODE_DIRECT:
					this._DataParser = new MPosDataParser(this.onStatusDataQueueUpdateEvent, this.onNormalDataQueueUpdateEvent);
					break;
				default:
					break;
			}
		}

		public bool isConnected()
		{
			return _IsConnected;
		}

		/// <summary>
		/// Returns at once if already connected, without reparsing the connection info. timeout is
		/// in seconds and is passed on to connectSocketAsync. The result is true only when the
		/// socket connected and startReadTask managed to send its start command.
		/// </summary>
		public async Task<bool> openAsync(MPosDeviceType deviceType, uint timeout = 3)
		{
			int connectResult = MPosResult.MPOS_FAIL;

			this._DeviceType = deviceType;


			MPosDebug.WriteLine("ConnectionImplementation openAsync : START", this._DebugId);
			MPosDebug.WriteLine("ConnectionImplementation openAsync : _IsConnected = " + _IsConnected, this._DebugId);
			if (_IsConnected)
			{
				MPosDebug.WriteLine("ConnectionImplementation openAsync : END", this._DebugId);
				return _IsConnected;
			}

			switch (this._ConnectionType)
			{
				case MPosInterfaceType.MPOS_INTERFACE_ETHERNET:
				case MPosInterfaceType.MPOS_INTERFACE_WIFI:
					this._HostAddress = this._ConnectionInfo;
					this._ServiceName = "9100";

					// The "host:port" form overrides the default port, e.g. "printer:6000" gives
					// host "printer" and service "6000"; without a colon the whole string is the
					// host and 9100 is used.
					if (this._ConnectionInfo.Contains(":"))
					{
						String[] strArray = this._ConnectionInfo.Split(':');
						this._HostAddress = strArray[0];
						this._ServiceName = strArray[1];
					}
					break;
				case MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH:
					// For Bluetooth the info is the device identifier handed to the RFCOMM helper;
					// service "1" only matters if no RFCOMM service is resolved and
					// connectSocketAsync falls back to a plain HostName connect.
					this._HostAddress = this._ConnectionInfo;
					this._ServiceName = "1";
					break;
			}

			MPosDebug.WriteLine("ConnectionImplementation openAsync : _HostAddress = " + _HostAddress, this._DebugId);
			MPosDebug.WriteLine("ConnectionImplementation openAsync : _ServiceName = " + _ServiceName, this._DebugId);

			try
			{
				// Holding the shared semaphore keeps this connect from overlapping a closeSocket
				// on any instance.
				await _SocketSemaphore.WaitAsync();
				connectResult = await this.connectSocketAsync(_HostAddress, _ServiceName, timeout);
				if (connectResult == MPosResult.MPOS_SUCCESS)
				{
					// connectSocketAsync has already set _IsConnected to true; this overwrites it
					// with whether the read loop started, so a failed start command counts as a
					// failed open.
					_IsConnected = await this.startReadTask(deviceType);
				}
				else
				{
					MPosDebug.WriteLine("ConnectionImplementation openAsync : connectSocketAsync failed. result = " + connectResult, this._DebugId);
				}
			}
			finally
			{
				_SocketSemaphore.Release();
			}


			// On failure any read loop is stopped and the socket disposed, so a later openAsync
			// starts from a clean state.
			if (!_IsConnected)
			{
				this.cancelAllTasks();
				await this.closeSocket();
			}

			MPosDebug.WriteLine("ConnectionImplementation openAsync : _IsConnected = " + _IsConnected, this._DebugId);
			MPosDebug.WriteLine("ConnectionImplementation openAsync : END", this._DebugId);
			return _IsConnected;
		}

		/// <summary>
		/// Creates a fresh StreamSocket, connects it within timeout seconds and returns an
		/// MPosResult code. On success it sets _IsConnected; on failure it disposes and nulls
		/// _Streamsocket. It does not take the semaphore itself: openAsync holds it around this
		/// call, while dataReadTask calls it directly after closeSocket.
		/// </summary>
		private async Task<int> connectSocketAsync(string hostName, string serviceName, uint timeout)
		{
			int iResult = MPosResult.MPOS_FAIL;
			MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : START");
			MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : hostName = " + hostName + ", serviceName = " + serviceName);

			try
			{
				bool bResult = true;
				// Only Bluetooth needs a permission check. A missing permission returns
				// MPOS_FAIL_NO_PERMISSION before any socket is created, while an exception thrown
				// by the check is only logged and the connect goes ahead.
				if (this._ConnectionType == MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH)
				{
					bResult = await MPosRfcommBluetoothHelper.checkBluetoothPermission(hostName);
				}

				if (!bResult)
				{
					MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : NO PERMISSION", this._DebugId);
					MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : END", this._DebugId);
					return MPosResult.MPOS_FAIL_NO_PERMISSION;
				}

			}
			catch (Exception e)
			{
				MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : ex = " + e.Message, this._DebugId);
			}


			try
			{
				MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : SocketSemaphore BEFORE ENTER", this._DebugId);
				MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : SocketSemaphore ENTERED", this._DebugId);
				// The previous socket is disposed before being replaced, so its streams are not
				// left open.
				if (this._Streamsocket != null)
				{
					this._Streamsocket.Dispose();
				}

				this._Streamsocket = new StreamSocket();
				// 1024 matches the chunk size writeSocketAsync uses for each payload slice.
				this._Streamsocket.Control.OutboundBufferSizeInBytes = 1024;

				RfcommDeviceService service = null;

				if (this._ConnectionType == MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH)
				{
					String deviceId = await MPosRfcommBluetoothHelper.getRfcommId(hostName);

					// If the RFCOMM id cannot be resolved, service stays null and the connect
					// below falls back to hostName and serviceName. Services[0] throws when the
					// device lists no serial-port service, and the outer catch turns that into
					// MPOS_FAIL.
					if (deviceId != null)
					{
						BluetoothDevice device = await BluetoothDevice.FromIdAsync(deviceId);

						// Retrieve list of RFCOMM services from the device
						// that match the serial port service UUID
						RfcommDeviceServicesResult serviceResult =
							await device.GetRfcommServicesForIdAsync(RfcommServiceId.FromUuid(RfcommServiceId.SerialPort.Uuid), BluetoothCacheMode.Uncached);

						// Select first match
						service = serviceResult.Services[0];
					}
				}

				using (var cts = new CancellationTokenSource())
				{
					// timeout is in seconds, so 3 becomes a 3000 ms cancellation; a cancelled
					// connect throws and ends in the catch below.
					cts.CancelAfter((int)timeout * 1000);

					MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : ConnectAsync-1", this._DebugId);
					if (this._ConnectionType == MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH && service != null)
					{
						await this._Streamsocket.ConnectAsync(service.ConnectionHostName, service.ConnectionServiceName).AsTask(cts.Token);
					}
					else
					{
						await this._Streamsocket.ConnectAsync(new HostName(hostName), serviceName).AsTask(cts.Token);
					}
					MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : ConnectAsync-2", this._DebugId);
				}

				MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.LocalAddress = " + _Streamsocket.Information.LocalAddress, this._DebugId);
				MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.LocalPort = " + _Streamsocket.Information.LocalPort, this._DebugId);
				MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.RemoteHostName = " + _Streamsocket.Information.RemoteHostName, this._DebugId);
				MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.RemoteAddress = " + _Streamsocket.Information.RemoteAddress, this._DebugId);
				MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.RemotePort = " + _Streamsocket.Information.RemotePort, this._DebugId);
				MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Information.RemoteServiceName = " + _Streamsocket.Information.RemoteServiceName, this._DebugId);
				MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : OutboundBufferSizeInBytes = " + _Streamsocket.Control.OutboundBufferSizeInBytes, this._DebugId);
				MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : NoDelay = " + _Streamsocket.Control.NoDelay, this._DebugId);

				// A short pause after connecting before the socket is reported as usable.
				await Task.Delay(100);
				this._IsConnected = true;
				iResult = MPosResult.MPOS_SUCCESS;
				service = null;
			}
			catch (Exception e)
			{
				iResult = MPosResult.MPOS_FAIL;
				MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : ex = " + e.Message + ", ex.HResult = " + e.HResult.ToString(), this._DebugId);

				if (this._Streamsocket != null)
				{
					this._Streamsocket.Dispose();
				}
				this._Streamsocket = null;

			}
			finally
			{
				MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : SocketSemaphore LEAVE", this._DebugId);
			}

			MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : END", this._DebugId);
			return iResult;
		}

		/// <summary>
		/// In BGATE mode the socket is left open and true is returned while
		/// MPosConnectionBuilderImplementation reports a device count above zero. Otherwise the
		/// read loop's token is cancelled before the socket is closed, because that loop reconnects
		/// whenever it finds _IsConnected false.
		/// </summary>
		public async Task<bool> closeAsync(uint timeout = 3)
		{
			MPosDebug.WriteLine("ConnectionImplementation closeAsync : START");

			if (_CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
			{
				if (MPosConnectionBuilderImplementation.GetDeviceCount() > 0)
				{
					MPosDebug.WriteLine("ConnectionImplementation closeAsync : END");
					return true;
				}
				else
				{
					MPosDebug.WriteLine("ConnectionImplementation closeAsync : other device is using, count = " + MPosConnectionBuilderImplementation.GetDeviceCount());
				}
			}

			cancelAllTasks();
			Task<bool> closeTask = this.closeSocket();


			MPosDebug.WriteLine("ConnectionImplementation closeAsync : END");
			return await closeTask;
		}

		/// <summary>
		/// Under the shared semaphore it discards any page or transaction data still buffered,
		/// marks the connection down and disposes the socket. The 250 ms pauses before entering and
		/// before releasing space out successive close and connect attempts. It always returns
		/// true; with no socket it just clears the state.
		/// </summary>
		private async Task<bool> closeSocket()
		{
			MPosDebug.WriteLine("ConnectionImplementation closeSocket : START", this._DebugId);
			try
			{
				await Task.Delay(250);
				await _SocketSemaphore.WaitAsync();
				this._DataStored = null;
				_IsConnected = false;
				MPosDebug.WriteLine("ConnectionImplementation closeSocket : Semaphore ENTER", this._DebugId);
				if (this._Streamsocket != null)
				{
					MPosDebug.WriteLine("ConnectionImplementation closeSocket : _streamsocket Dispose", this._DebugId);
					this._Streamsocket.Dispose();
					this._Streamsocket = null;
				}
			}
			finally
			{
				MPosDebug.WriteLine("ConnectionImplementation closeSocket : Semaphore LEAVE", this._DebugId);
				await Task.Delay(250);
				_SocketSemaphore.Release();
			}

			MPosDebug.WriteLine("ConnectionImplementation closeSocket : END", this._DebugId);
			return true;
		}

		/// <summary>
		/// Performs one read of up to 4096 bytes and returns a copy of it, or null when the socket
		/// is missing or nothing arrived before the timeout. Each chunk read is also enqueued in
		/// the parser, flagged as normal data only when the device type is a printer. A timeout of
		/// 0 waits without limit, which is how dataReadTask calls it.
		/// </summary>
		public async Task<Byte[]> readAsync(uint timeoutInmilliseconds = 3000)
		{
			Byte[] readResult = null;

			MPosDebug.WriteLine("ConnectionImplementation readAsync : START", this._DebugId);
			if (this._Streamsocket == null)
			{
				MPosDebug.WriteLine("ConnectionImplementation readAsync : Socket is null", this._DebugId);
				MPosDebug.WriteLine("ConnectionImplementation readAsync : END", this._DebugId);
				return null;
			}

			int num = await readSocketAsync((readData) =>
		  {
			  readResult = new byte[readData.Length];
			  Buffer.BlockCopy(readData, 0, readResult, 0, readData.Length);


			  bool isNormalData = false;
			  if (this._DeviceType == MPosDeviceType.MPOS_DEVICE_PRINTER)
			  {
				  isNormalData = true;
			  }

			  _DataParser.dataEnqueue(readResult, isNormalData);

		  }, timeoutInmilliseconds);

			MPosDebug.WriteLine("ConnectionImplementation readAsync : END", this._DebugId);
			return readResult;
		}

		/// <summary>
		/// Returns the number of bytes handed to resultAction, or 0 when there is no socket,
		/// nothing arrived, or an error occurred. Any exception, including the
		/// TaskCanceledException raised by the timeout, goes through onReadWriteErrorEvent, which
		/// treats only closed or aborted HRESULTs as a disconnect.
		/// </summary>
		private async Task<int> readSocketAsync(Action<byte[]> resultAction, uint timeoutInmilliseconds = 3000)
		{
			int readLength = 0;
			MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : START", this._DebugId);
			MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : timeoutInmilliseconds = " + timeoutInmilliseconds, this._DebugId);

			if (this._Streamsocket == null)
			{
				MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : _streamsocket is null", this._DebugId);
				MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : END", this._DebugId);
				return readLength;
			}

			await Task.Delay(100);
			// A new DataReader is made on each call and detached from the socket's input stream
			// before disposal, because disposing an attached DataReader also closes the stream and
			// would end the connection.
			DataReader dataReader = new DataReader(this._Streamsocket.InputStream);

			try
			{
				// Partial lets LoadAsync complete as soon as any bytes are available instead of
				// waiting for the full 4096.
				dataReader.InputStreamOptions = InputStreamOptions.Partial;
				using (var cts = new CancellationTokenSource())
				{
					cts.CancelAfter((int)timeoutInmilliseconds);

					try
					{
						MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : LoadAsync-1", this._DebugId);
						uint inBufferCnt = 0;
						// With a timeout of 0 no token is attached, so the load waits until data
						// arrives or the socket fails.
						if (timeoutInmilliseconds > 0)
						{
							inBufferCnt = await dataReader.LoadAsync(4096).AsTask(cts.Token);

						}
						else
						{
							inBufferCnt = await dataReader.LoadAsync(4096);
						}

						MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : LoadAsync-2", this._DebugId);
						MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : inBufferCnt = " + inBufferCnt, this._DebugId);
						if (inBufferCnt > 0)
						{
							Byte[] resultData = new Byte[inBufferCnt];
							MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : ReadBytes-1", this._DebugId);
							dataReader.ReadBytes(resultData);
							MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : ReadBytes-2", this._DebugId);
							MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : hexaString = " + MPosByteArrayHelper.hexaString(resultData), this._DebugId);

							resultAction(resultData);
							readLength = resultData.Length;
						}
					}
					catch (Exception ex)
					{
						MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : onReadWriteErrorEvent");
						onReadWriteErrorEvent((uint)ex.HResult, ex.Message);
						dataReader.DetachStream();

						if (ex is System.Threading.Tasks.TaskCanceledException)
						{
							MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : System.Threading.Tasks.TaskCanceledException");
						}
					}
				}

				dataReader.DetachStream();
			}
			finally
			{
				if (dataReader != null)
				{
					dataReader.Dispose();
				}
			}

			MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : END", this._DebugId);
			return readLength;
		}

		/// <summary>
		/// Returns the number of payload bytes accepted, excluding any framing, or 0 when there is
		/// no socket or data is null. With storeData set and page or transaction mode on, nothing
		/// is sent: data is appended to _DataStored (10 stored plus 5 new gives 15) and data.Length
		/// is returned. Otherwise the bytes go straight to writeSocketAsync.
		/// </summary>
		public async Task<int> writeAsync(int deviceId, byte[] data, bool storeData = true, bool addHeader = true, uint timeoutInmilliseconds = 3000)
		{
			int bytesWritten = 0;

			MPosDebug.WriteLine("ConnectionImplementation writeAsync : START", this._DebugId);
			if (this._Streamsocket == null || data == null)
			{
				MPosDebug.WriteLine("ConnectionImplementation writeAsync : Socket is null or data is null", this._DebugId);
				MPosDebug.WriteLine("ConnectionImplementation writeAsync : END", this._DebugId);
				return 0;
			}

			MPosDebug.WriteLine("ConnectionImplementation writeAsync : data.length = " + data.Length, this._DebugId);
			MPosDebug.WriteLine("ConnectionImplementation writeAsync : _CommandMode = " + _CommandMode, this._DebugId);
			MPosDebug.WriteLine("ConnectionImplementation writeAsync : _PageModeInOut = " + this._PageModeInOut + " _TransactionModeInOut = " + this._TransactionModeInOut, this._DebugId);

			if ((this._TransactionModeInOut && storeData) || (this._PageModeInOut && storeData))
			{

				if (this._DataStored != null)
				{
					byte[] tempDataStored = new byte[_DataStored.Length + data.Length];
					Buffer.BlockCopy(this._DataStored, 0, tempDataStored, 0, _DataStored.Length);
					Buffer.BlockCopy(data, 0, tempDataStored, _DataStored.Length, data.Length);
					this._DataStored = tempDataStored;
				}
				else
				{
					this._DataStored = data;
				}

				MPosDebug.WriteLine("ConnectionImplementation writeAsync : Data size to add  (" + data.Length + ") bytes", this._DebugId);
				MPosDebug.WriteLine("ConnectionImplementation writeAsync : stored data size to add  (" + _DataStored.Length + ") bytes", this._DebugId);
				MPosDebug.WriteLine("ConnectionImplementation writeAsync : END", this._DebugId);

				return data.Length;
			}

			bytesWritten = await this.writeSocketAsync(deviceId, data, addHeader, timeoutInmilliseconds);

			MPosDebug.WriteLine("ConnectionImplementation writeAsync : bytesWritten = " + bytesWritten, this._DebugId);
			MPosDebug.WriteLine("ConnectionImplementation writeAsync : END", this._DebugId);
			return bytesWritten;
		}

		/// <summary>
		/// Splits data into slices of at most 1024 bytes and writes each as its own framed message,
		/// so 2500 bytes go out as 1024, 1024 and 452. The loop ends when the per-chunk counts use
		/// up data.Length or when a write throws; the return value is the sum of the per-chunk
		/// results.
		/// </summary>
		private async Task<int> writeSocketAsync(int deviceId, byte[] data, bool addHeader, uint timeoutInmilliseconds)
		{
			MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : START", this._DebugId);
			MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : timeoutInmilliseconds = " + timeoutInmilliseconds, this._DebugId);
			if (this._Streamsocket == null || data == null)
			{
				MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : _Streamsocket is null or data is null", this._DebugId);
				MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : END", this._DebugId);
				return 0;
			}


			int totalWrittenBytes = 0;
			int result = 0;
			int nRestCount = data.Length;
			int mPosHeaderLength = 0;
			this._WritingInProgress = true;


			while (nRestCount > 0)
			{
				byte[] dataToWrite = null;
				int nCount = 0;

				MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : nRestCount = " + nRestCount, this._DebugId);

				if (nRestCount > 1024)
				{
					nCount = 1024;
				}
				else
				{
					nCount = nRestCount;
				}
				dataToWrite = data.Skip<byte>(totalWrittenBytes).Take<byte>(nCount).ToArray<byte>();

				if (addHeader == true)
				{
					// Framing is added only when addHeader is true and deviceId is below 255;
					// otherwise the slice is sent as it is.
					if (deviceId < 255)
					{
						if (this._CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
						{
							// In BGATE mode each slice is wrapped in page start and end commands
							// around the header-added body, and 22 is the number of bytes that
							// wrapping counts as framing when the sent count is adjusted below.
							mPosHeaderLength = 22;
							dataToWrite = MPosByteArrayHelper.concat(new[] {
																	 MPosBgateCmdBuilder.getPageStartEndCmd((uint)deviceId, BgateMultiConnectionPage.START ),
																	 MPosBgateCmdBuilder.addMPosHeaderData((uint)deviceId, dataToWrite),
																	 MPosBgateCmdBuilder.getPageStartEndCmd((uint)deviceId, BgateMultiConnectionPage.END),
																	}
													);
						}
						else
						{
							int dataLength = dataToWrite.Length;
							mPosHeaderLength = 8;
							// DIRECT header: four fixed bytes, the device id byte, then the slice
							// length in four little-endian bytes; a 1024-byte slice gives length
							// bytes 0x00, 0x04, 0x00, 0x00.
							Byte[] header = new[] { (Byte)0x08, (Byte)0x7E, (Byte)0x64, (Byte)deviceId,
													(Byte)(dataLength % 256),
													(Byte)((dataLength % 65536) / 256),
													(Byte)((dataLength % 16777216) / 65536),
													(Byte)(dataLength / 16777216) };
							dataToWrite = MPosByteArrayHelper.concat(new[] { header, dataToWrite });
						}
					}
				}



				// The writer is detached before disposal so the socket's output stream stays open
				// for the next chunk.
				using (DataWriter dataWriter = new DataWriter(this._Streamsocket.OutputStream))
				{
					using (var cts = new CancellationTokenSource())
					{
						cts.CancelAfter((int)timeoutInmilliseconds);

						try
						{
							dataWriter.WriteBytes(dataToWrite);
							uint writtenBytes = await dataWriter.StoreAsync().AsTask(cts.Token);
							result = (int)writtenBytes;

							await dataWriter.FlushAsync();

							MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : writtenBytes = " + result, this._DebugId);
							// Framing bytes are subtracted only when the whole framed chunk was
							// reported written, so a 1024-byte DIRECT slice stored as 1032 bytes
							// counts as 1024.
							if (addHeader && result == dataToWrite.Length)
							{
								result -= mPosHeaderLength;
							}
						}
						catch (Exception ex)
						{
							MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : onReadWriteErrorEvent");
							onReadWriteErrorEvent((uint)ex.HResult, ex.Message);
							dataWriter.DetachStream();

							MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : ex = " + ex.Message + ", ex.HResult = " + ex.HResult.ToString("X2"), this._DebugId);
							// Zeroing the remainder ends the loop after the first failed chunk;
							// bytes written by earlier chunks are still counted in the return
							// value.
							nRestCount = 0;
							result = 0;
						}

					}

					dataWriter.DetachStream();
				}

				totalWrittenBytes += result;
				nRestCount -= result;
				dataToWrite = null;

			}


			this._WritingInProgress = false;
			MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : total writtenBytes = " + totalWrittenBytes + ", mPosHeaderLength = " + mPosHeaderLength, this._DebugId);
			MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : END", this._DebugId);

			return totalWrittenBytes;
		}

		/// <summary>
		/// Polls every 10 ms until the plug-and-play list holds at least one id, then returns its
		/// count; returns 0 once more than timeout ms have passed. The stopwatch is paused while
		/// the elapsed time is checked and restarted afterwards. A list that is already non-empty
		/// returns immediately.
		/// </summary>
		private async Task<int> waitForDeviceIdToBeAdded(uint timeout = 1000)
		{
			if (this._DeviceIdList.Count == 0)
			{
				Stopwatch stopWatch = new Stopwatch();
				stopWatch.Start();
				do
				{
					await Task.Delay(10);

					stopWatch.Stop();

					if (stopWatch.ElapsedMilliseconds > timeout)
					{
						MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : TIME-OUT", this._DebugId);
						return 0;
					}

					stopWatch.Start();

				} while (this._DeviceIdList.Count == 0);

				stopWatch = null;
			}

			return this._DeviceIdList.Count;
		}

		public int[] getAllDeviceId()
		{
			return this._DeviceIdList.ToArray();
		}

		/// <summary>
		/// With no deviceType it returns the lowest listed id. With a deviceType it returns the
		/// lowest listed id in that type's half-open range, e.g. a printer object searches 10 up to
		/// but not including 20. An unlisted type, or a list still empty after waiting, leaves the
		/// range at 0 to 0 and yields -1.
		/// </summary>
		public async Task<int> getLowestDeviceId(uint timeout = 1500, Object deviceType = null)
		{
			int id = -1;

			MPosDebug.WriteLine("ConnectionImplementation getLowestDeviceId : START");

			if (deviceType == null)
			{
				int waitForDevIDReadyResult = await waitForDeviceIdToBeAdded(timeout);

				if (waitForDevIDReadyResult > 0)
				{
					// The list is sorted ascending when it is filled, so First() is the lowest id.
					id = _DeviceIdList.First();
					MPosDebug.WriteLine("ConnectionImplementation getLowestDeviceId : id = " + id);
					MPosDebug.WriteLine("ConnectionImplementation getLowestDeviceId : END");

					return id;
				}
			}

			int devId = -1, startIndex = 0, endIndex = 0;

			int waitForDevIDReadyResult2 = await waitForDeviceIdToBeAdded(timeout);

			if (waitForDevIDReadyResult2 > 0)
			{
				if (deviceType is MPosDeviceLabelPrinterImplementation)
				{
					startIndex = 1;
					endIndex = 10;
				}
				else if (deviceType is MPosDevicePrinterImplementation)
				{
					startIndex = 10;
					endIndex = 20;
				}
				else if (deviceType is MPosControllerScannerImplementation)
				{
					startIndex = 40;
					endIndex = 50;
				}
				else if (deviceType is MPosControllerBCDImplementation)
				{
					startIndex = 110;
					endIndex = 120;
				}
				else if (deviceType is MPosControllerTTYUSBImplementation)
				{
					startIndex = 120;
					endIndex = 130;
				}

			}

			var devIdList = this._DeviceIdList.Where(x => x >= startIndex && x < endIndex);
			devId = devIdList.Count() > 0 ? devIdList.First() : -1;

			MPosDebug.WriteLine("ConnectionImplementation getLowestDeviceId : devId = " + devId);
			MPosDebug.WriteLine("ConnectionImplementation getLowestDeviceId : END");


			return devId;
		}

		/// <summary>
		/// Returns true only when deviceId is listed and lies in the range matching the given
		/// deviceType: label printer 1–9, POS printer 10–19, scanner 40–49, BCD 110–119. Id 0 and
		/// ids of 255 or more are rejected without waiting; any other id, including the 120–129
		/// range used by getLowestDeviceId, returns false.
		/// </summary>
		public async Task<bool> isAvailableDeviceId(Object deviceType, uint deviceId, uint timeout = 1000)
		{
			bool result = false;
			uint devId = deviceId;

			MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : START", this._DebugId);
			MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : deviceId = " + devId, this._DebugId);

			if (devId <= 0 || devId >= 255)
			{
				MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : END", this._DebugId);
				return result;
			}


			int waitForDevIDReadyResult = await waitForDeviceIdToBeAdded(timeout);
			if (waitForDevIDReadyResult > 0)
			{
				if (devId >= 1 && devId <= 9)
				{
					MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : Label Printer, deviceId = " + devId, this._DebugId);

					if ((deviceType is MPosDeviceLabelPrinterImplementation) && this._DeviceIdList.Any(x => x == devId))
					{
						result = true;
					}

				}
				else if (devId >= 10 && devId <= 19)
				{
					MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : POS Printer, deviceId = " + devId, this._DebugId);

					if ((deviceType is MPosDevicePrinterImplementation) && this._DeviceIdList.Any(x => x == devId))
					{
						result = true;
					}

				}
				else if (devId >= 40 && devId <= 49)
				{
					MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : Barcode Scanner, deviceId = " + devId, this._DebugId);


					if ((deviceType is MPosControllerScannerImplementation) && this._DeviceIdList.Any(x => x == devId))
					{
						result = true;
					}

				}
				else if (devId >= 110 && devId <= 119)
				{
					MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : BCD, deviceId = " + devId, this._DebugId);

					if ((deviceType is MPosControllerBCDImplementation) && this._DeviceIdList.Any(x => x == devId))
					{
						result = true;
					}

				}

			}

			MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : result = " + result, this._DebugId);
			MPosDebug.WriteLine("ConnectionImplementation isAvailableDeviceId : END", this._DebugId);

			return result;
		}


		/// <summary>
		/// Removing before adding keeps a delegate from being subscribed twice, so repeated adds
		/// still give one call per event; the other add methods follow the same pattern.
		/// </summary>
		public void addDataReadEvent(Action<int, Byte[]> dataDelegate)
		{
			MPosDebug.WriteLine("ConnectionImplementation addDataReadEvent", this._DebugId);
			removeDataReadEvent(dataDelegate);
			_DataEvent += dataDelegate;
		}

		public void removeDataReadEvent(Action<int, Byte[]> dataDelegate)
		{
			MPosDebug.WriteLine("ConnectionImplementation removeDataReadEvent", this._DebugId);
			if (_DataEvent != null)
			{
				_DataEvent -= dataDelegate;
			}
		}

		public void removeDisconnectedEvent(Action disconnectedDelegate)
		{
			MPosDebug.WriteLine("ConnectionImplementation removeDisconnectedEvent", this._DebugId);
			if (_DisconnectedEvent != null)
			{
				_DisconnectedEvent -= disconnectedDelegate;
			}
		}

		public void addDisconnectedEvent(Action disconnectedDelegate)
		{
			MPosDebug.WriteLine("ConnectionImplementation addDisconnectedEvent", this._DebugId);
			removeDisconnectedEvent(disconnectedDelegate);
			_DisconnectedEvent += disconnectedDelegate;
		}

		public void addStatusUpdateEvent(Action<int, Byte[]> statusDelegate)
		{
			MPosDebug.WriteLine("ConnectionImplementation addStatusUpdateEvent", this._DebugId);
			removeStatusUpdateEvent(statusDelegate);
			_StatusUpdateEvent += statusDelegate;
		}

		public void addDeviceListUpdateEvent(Action<int[]> devListDelegate)
		{
			MPosDebug.WriteLine("ConnectionImplementation addDeviceListUpdateEvent");
			removeDeviceListUpdateEvent(devListDelegate);
			_DevListUpdateEvent += devListDelegate;
		}

		public void addConnectedEvent(Action connectedDelegate)
		{
			MPosDebug.WriteLine("ConnectionImplementation addConnectedEvent");
			removeConnectedEvent(connectedDelegate);
			_ConnectedEvent += connectedDelegate;
		}

		public void removeConnectedEvent(Action connectedDelegate)
		{
			MPosDebug.WriteLine("ConnectionImplementation removeStatusUpdateEvent");
			if (_ConnectedEvent != null)
			{
				_ConnectedEvent -= connectedDelegate;
			}
		}

		public void removeStatusUpdateEvent(Action<int, Byte[]> statusDelegate)
		{
			MPosDebug.WriteLine("ConnectionImplementation removeStatusUpdateEvent");
			if (_StatusUpdateEvent != null)
			{
				_StatusUpdateEvent -= statusDelegate;
			}
		}

		public void removeDeviceListUpdateEvent(Action<int[]> devListDelegate)
		{
			MPosDebug.WriteLine("ConnectionImplementation removeDeviceListUpdateEvent");
			if (_DevListUpdateEvent != null)
			{
				_DevListUpdateEvent -= devListDelegate;
			}
		}



		private void fireConnectedEvent()
		{
			this._IsConnected = true;

			MPosDebug.WriteLine("ConnectionImplementation fireConnectedEvent : _IsConnected = " + _IsConnected, this._DebugId);
			if (_ConnectedEvent != null)
			{
				_ConnectedEvent();
			}
		}

		/// <summary>
		/// Clearing _IsConnected is what makes dataReadTask close and reconnect the socket on its
		/// next pass.
		/// </summary>
		private void fireDisconnectedEvent()
		{
			this._IsConnected = false;

			MPosDebug.WriteLine("ConnectionImplementation fireDisconnectedEvent : _IsConnected = " + _IsConnected, this._DebugId);

			if (_DisconnectedEvent != null)
			{
				_DisconnectedEvent();
			}
		}

		/// <summary>
		/// Only these three HRESULTs count as a lost connection; any other error, such as a read
		/// timeout, is logged and leaves the connection state unchanged.
		/// </summary>
		private void onReadWriteErrorEvent(uint exceptionResult, string message)
		{

			MPosDebug.WriteLine("ConnectionImplementation onReadWriteErrorEvent : message = " + message + " (0x" + exceptionResult.ToString("x2") + ")", this._DebugId);
			switch (exceptionResult)
			{
				case 0x80000013: //object closed
				case 0x800703E3: //operation aborted
				case 0x80072745: //connection aborted
					{
						fireDisconnectedEvent();
					}
					break;
			}
		}

		/// <summary>
		/// Cancels the read loop's token and waits on its task. Any exception from the wait is
		/// swallowed, and both fields are cleared in every case so that startReadTask can create a
		/// new loop.
		/// </summary>
		private void cancelAllTasks()
		{
			MPosDebug.WriteLine("ConnectionImplementation cancelAllTasks : START");
			try
			{
				if (_StatusEventCts != null)
				{
					_StatusEventCts.Cancel();
				}

				if (_StatusEventTask != null)
				{
					_StatusEventTask.Wait();
				}

			}
			catch (Exception)
			{
			}
			finally
			{
				_StatusEventCts = null;
				_StatusEventTask = null;
			}

			MPosDebug.WriteLine("ConnectionImplementation cancelAllTasks : END");
		}

		/// <summary>
		/// Drains the whole data queue into one array and routes it by deviceId. Id 255 carries the
		/// attached-device list with one id per byte: bytes 12, 1, 41 become the list 1, 12, 41,
		/// and the device-list event receives a copy of it. Id 0 and every other id go to the data
		/// event, and nothing is raised when the queue is empty.
		/// </summary>
		private void onNormalDataQueueUpdateEvent(int deviceId)
		{
			Byte[] resultData;

			MPosDebug.WriteLine("ConnectionImplementation onNormalDataQueueUpdateEvent : _dataQueue.Count =" + this._DataParser._dataQueue.Count, this._DebugId);


			if (this._DataParser._dataQueue.Count == 0)
			{
				return;
			}

			resultData = new Byte[this._DataParser._dataQueue.Count];
			for (int i = 0; i < resultData.Length; i++)
			{
				resultData[i] = this._DataParser._dataQueue.Dequeue();
			}

			switch (deviceId)
			{
				case 0://command response
					{
						MPosDebug.WriteLine("ConnectionImplementation onNormalDataQueueUpdateEvent : BgateDeviceId.COMMAND");
						if (_DataEvent == null)
						{
							MPosDebug.WriteLine("ConnectionImplementation onNormalDataQueueUpdateEvent : _DataEvent is null");
						}
						if (_DataEvent != null)
						{
							_DataEvent(deviceId, resultData);
						}
					}
					break;
				case 255://plug and play device list
					{
						MPosDebug.WriteLine("ConnectionImplementation onNormalDataQueueUpdateEvent : BgateDeviceId.PNP_COMMAND");
						// The list is replaced, not merged, so ids missing from the latest report
						// disappear.
						this._DeviceIdList.Clear();

						byte[] sortedArray = resultData.OrderBy(x => x).ToArray();
						foreach (var item in sortedArray)
						{
							this._DeviceIdList.Add(item);
						}

						if (_DevListUpdateEvent != null)
						{
							_DevListUpdateEvent(this.getAllDeviceId());
						}

					}
					break;

				default:
					MPosDebug.WriteLine("ConnectionImplementation onNormalDataQueueUpdateEvent : deviceId = " + deviceId);
					if (_DataEvent != null)
					{
						_DataEvent(deviceId, resultData);
					}
					break;
			}

		}

		/// <summary>
		/// Status arrives in 4-byte records. Each call takes one record and leaves any further
		/// bytes queued, so 6 queued bytes yield one record with 2 bytes left over.
		/// </summary>
		private void onStatusDataQueueUpdateEvent(int deviceId)
		{
			MPosDebug.WriteLine("ConnectionImplementation onStatusDataQueueUpdateEvent : deviceId = " + deviceId + ", _statusQueue.Count =" + this._DataParser._statusQueue.Count, this._DebugId);

			if (this._DataParser._statusQueue.Count >= 4)
			{
				Byte[] statusData = new Byte[4];
				for (int i = 0; i < 4; i++)
				{
					statusData[i] = this._DataParser._statusQueue.Dequeue();
				}


				if (_StatusUpdateEvent != null)
				{
					_StatusUpdateEvent(deviceId, statusData);
				}
			}
		}

		/// <summary>
		/// Sends the start command to id 255 without buffering or framing, and starts the read loop
		/// only if every byte was written. In BGATE mode the command enables plug-and-play. In
		/// other modes it is empty; an empty write returns 0, which equals its length, so the loop
		/// still starts.
		/// </summary>
		private async Task<bool> startReadTask(MPosDeviceType deviceType)
		{
			bool result = true;

			MPosDebug.WriteLine("ConnectionImplementation startReadTask : START");

			cancelAllTasks();

			Byte[] cmd = null;
			switch (this._CommandMode)
			{
				case MPosCommandMode.MPOS_COMMAND_MODE_BGATE:
					cmd = MPosBgateCmdBuilder.getPnpEnableDisableCmd(enable: true);
					break;
				default:
					cmd = new byte[] { };
					break;
			}

			if (await this.writeAsync(255, cmd, false, false) == cmd.Length)
			{
				_StatusEventCts = new CancellationTokenSource();
				_StatusEventTask = Task.Factory.StartNew(() => this.dataReadTask(_StatusEventCts.Token),
														 _StatusEventCts.Token,
														 TaskCreationOptions.LongRunning,
														 TaskScheduler.Default);
			}
			else
			{
				MPosDebug.WriteLine("ConnectionImplementation startReadTask : failed to start read-task");
				result = false;
			}

			MPosDebug.WriteLine("ConnectionImplementation startReadTask : END");
			return result;
		}

		/// <summary>
		/// Runs until its token is cancelled, which is checked only at the top of each pass. Each
		/// pass waits 20 ms and then either reconnects with a 3-second timeout, when _IsConnected
		/// is false, or performs one readAsync with no timeout, which blocks until data arrives and
		/// feeds it to the parser. Exceptions are logged and the loop carries on.
		/// </summary>
		private async void dataReadTask(CancellationToken token)
		{
			MPosDebug.WriteLine("ConnectionImplementation dataReadTask : START");
			while (true)
			{
				if (token.IsCancellationRequested == true)
				{
					MPosDebug.WriteLine("ConnectionImplementation dataReadTask : token.IsCancellationRequested");
					MPosDebug.WriteLine("ConnectionImplementation dataReadTask : END");
					break;
				}

				await Task.Delay(20);

				try
				{
					MPosDebug.WriteLine("ConnectionImplementation dataReadTask : _IsConnected = " + _IsConnected, this._DebugId);

					if (_IsConnected == false)
					{
						await this.closeSocket();
						// The reconnect runs without the semaphore and does not resend the start
						// command; on success the connected event is raised directly and the next
						// pass resumes reading on the new socket.
						if (await this.connectSocketAsync(_HostAddress, _ServiceName, 3) == MPosResult.MPOS_SUCCESS)
						{
							await Task.Delay(100);
							_ConnectedEvent?.Invoke();
						}
						continue;
					}


					MPosDebug.WriteLine("ConnectionImplementation dataReadTask : readAsync-1");
					Byte[] readData = await this.readAsync(0);

					if (readData == null)
					{
						MPosDebug.WriteLine("ConnectionImplementation dataReadTask : no data read");
					}

					MPosDebug.WriteLine("ConnectionImplementation dataReadTask : readAsync-2");
				}
				catch (Exception ex)
				{
					MPosDebug.WriteLine("ConnectionImplementation dataReadTask : " + ex.Message);
				}
			}

			MPosDebug.WriteLine("ConnectionImplementation dataReadTask : END");
		}

		private async void connectableStateTask(CancellationToken token)
		{
			MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : START");
			while (true)
			{
				if (token.IsCancellationRequested == true)
				{
					MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : token.IsCancellationRequested");
					MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : END");
					break;
				}

				if (this._ConnectionType != MPosInterfaceType.MPOS_INTERFACE_ETHERNET && this._ConnectionType != MPosInterfaceType.MPOS_INTERFACE_WIFI)
				{
					MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : END");
					break;
				}

				if (_IsConnected == false || this._WritingInProgress)
				{
					continue;
				}

				await Task.Delay(500);

				try
				{
					using (StreamSocket checkSocket = new StreamSocket())
					{
						using (var cts = new CancellationTokenSource())
						{
							cts.CancelAfter(2500);
							MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : ConnectAsync-1, _HostAddress = " + _HostAddress);
							await checkSocket.ConnectAsync(new HostName(_HostAddress), "80", SocketProtectionLevel.PlainSocket).AsTask(cts.Token);
							MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : ConnectAsync-2");
							checkSocket.Dispose();
						}
					}
				}
				catch (Exception ex)
				{
					MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : message = " + ex.Message + " (0x" + ex.HResult.ToString("x2") + ")", this._DebugId);
					if (this._Streamsocket != null && ex.HResult != unchecked((int)0x8007274D)) //connection refused
					{
						MPosDebug.WriteLine("ConnectionImplementation connectableStateTask : _streamsocket Dispose", this._DebugId);
						this._Streamsocket.Dispose();
					}
				}
			}
		}


		/// <summary>
		/// Bytes held back by writeAsync in page or transaction mode; closeSocket and
		/// clearBufferStored reset it to null.
		/// </summary>
		Byte[] _DataStored { get; set; }
		/// <summary>
		/// Appends data to the stored buffer, or sets it when nothing is stored yet; passing null
		/// clears the buffer whatever it held.
		/// </summary>
		public void setBufferStored(Byte[] data, bool addHeaer = true)
		{
			if (this._DataStored != null)
			{
				MPosDebug.WriteLine("setBufferStored : old buffer size = " + this._DataStored.Length, this._DebugId);
			}

			if (data != null)
			{
				MPosDebug.WriteLine("setBufferStored : buffer size to add= " + data.Length, this._DebugId);
			}

			if (this._DataStored != null && data != null)
			{
				byte[] tempDataStored = new byte[_DataStored.Length + data.Length];
				Buffer.BlockCopy(this._DataStored, 0, tempDataStored, 0, this._DataStored.Length);
				Buffer.BlockCopy(data, 0, tempDataStored, this._DataStored.Length, data.Length);
				this._DataStored = tempDataStored;
			}
			else
			{
				this._DataStored = data;
			}

			MPosDebug.WriteLine("setBufferStored : current buffer size = " + (this._DataStored != null ? this._DataStored.Length : 0), this._DebugId);

		}

		public Byte[] getBufferStored()
		{
			return this._DataStored;
		}

		/// <summary>
		/// Sends the whole stored buffer to deviceId with header framing, passing storeData false
		/// so it is not buffered again even while page or transaction mode is on. The buffer is
		/// cleared whether or not the write succeeded. MPOS_FAIL_WRITE is returned when fewer
		/// payload bytes were reported than were stored, and MPOS_SUCCESS when nothing was stored.
		/// </summary>
		public async Task<int> clearBufferStored(int deviceId)
		{
			MPosDebug.WriteLine("MPosConnectionImplementation clearBufferStored : START", this._DebugId);

			int wroteLength = 0;
			int result = MPosResult.MPOS_SUCCESS;
			if (this._DataStored != null)
			{

				wroteLength = await this.writeAsync(deviceId, this._DataStored, false, true);
				if (wroteLength != _DataStored.Length)
				{
					result = MPosResult.MPOS_FAIL_WRITE;
				}

				MPosDebug.WriteLine("MPosConnectionImplementation clearBufferStored : _DataStored = " + _DataStored.Length + ", writtenBytes = " + wroteLength, this._DebugId);
			}
			this._DataStored = null;

			MPosDebug.WriteLine("MPosConnectionImplementation clearBufferStored : END", this._DebugId);
			return result;
		}
	}
}
