/*
 * Opens a printer service over a built connection and sends bitmap and one-dimensional barcode
 * data to it. openService builds the connection, hooks its events, opens it, settles the device
 * ID, and keeps the service open only if the reported model name matches one of four families. On
 * any failure it closes and drops the connection. printBitmap and print1DBarcode both require
 * IsOpen and a live _MPosConnection. Each turns its input into a byte array and writes it with a
 * 3000 timeout, then maps the outcome to an MPosDeviceErrorCode value.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media.Imaging;
using Plugin.BravoRia.Abstractions;
namespace Plugin.BravoRia
{
	internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
	{
		public async Task<int> printBitmap(Object platformImage, int width, int alignment, int brightness, bool isDithering, bool isCompress)
		{
			var writtenBytes = 0;
			byte[] writeData;

			MPosDebug.WriteLine("PrinterImplementation printBitmap : START");
			MPosDebug.WriteLine("PrinterImplementation printBitmap : width = " + width + ", alignment = " + alignment + ", brightness = " + brightness);
			MPosDebug.WriteLine("PrinterImplementation printBitmap : isDithering = " + isDithering + ", isCompress = " + isCompress);

			if ((!IsOpen)
			||  (_MPosConnection == null)
				)
			{
				MPosDebug.WriteLine("PrinterImplementation printBitmap : MPOS_FAIL_NO_OPEN");
				MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
				return MPosDeviceErrorCode.MPOS_FAIL_NO_OPEN;
			}

			// Only a width of exactly zero is rejected here; negative widths are passed on to
			// getPrintImageData unchanged.
			if (width==0 )
			{
				MPosDebug.WriteLine("PrinterImplementation printBitmap : MPOS_FAIL_INVALID_PARAMETER");
				MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
				return MPosDeviceErrorCode.MPOS_FAIL_INVALID_PARAMETER;
			}

			// Only the two XAML bitmap types are accepted; any other object, including null,
			// returns MPOS_FAIL_INVALID_PARAMETER.
			if (!(platformImage is BitmapImage) && !(platformImage is WriteableBitmap))
			{
				MPosDebug.WriteLine("PrinterImplementation printBitmap : Type not supported");
				MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
				return MPosDeviceErrorCode.MPOS_FAIL_INVALID_PARAMETER;
			}
			writtenBytes = 0;
			writeData = null;

			try
			{
				if (platformImage is WriteableBitmap)
				{
					writeData = await getPrintImageData(platformImage as WriteableBitmap, width, isCompress, brightness, alignment, isDithering);
				}
				else if (platformImage is BitmapImage)
				{
					// A BitmapImage gives no pixel access, so the image is reopened from its
					// UriSource and decoded again. The stream stays open until getPrintImageData
					// has finished, because that call is awaited inside the using block.
					using (IRandomAccessStream stream = await RandomAccessStreamReference.CreateFromUri((platformImage as BitmapImage).UriSource).OpenReadAsync())
					{
						var decoder = await BitmapDecoder.CreateAsync(stream);
						writeData = await getPrintImageData(decoder, width, isCompress, brightness, alignment, isDithering);
					}
				}
			}
			catch (Exception e)
			{
				// A conversion exception is only logged and leaves writeData null, which becomes
				// MPOS_FAIL_PRINT below instead of reaching the caller.
				MPosDebug.WriteLine("PrinterImplementation printBitmap : Exception = " + e);
			}

			if (writeData != null)
			{
				// This write sits outside the try block, so an exception thrown by writeAsync
				// reaches the caller of printBitmap.
				writtenBytes = await _MPosConnection.writeAsync(this.DeviceID, writeData, true, true, 3000);
			}

			MPosDebug.WriteLine("PrinterImplementation printBitmap : written bytes = " + writtenBytes);
			MPosDebug.WriteLine("PrinterImplementation printBitmap : END");

			// A partial write counts as failure: if 1200 bytes were built but 1000 were written,
			// the result is MPOS_FAIL_PRINT.
			if ((writeData==null)
			||  (writtenBytes!=writeData.Length)
				)
			{
				return MPosDeviceErrorCode.MPOS_FAIL_PRINT;
			}

			return MPosDeviceErrorCode.MPOS_SUCCESS;
		}

		public async Task<int> print1DBarcode(string data, int symbology, int width, int height, int alignment, int textPosition)
		{
			var writtenBytes = 0;

			MPosDebug.WriteLine("PrinterImplementation print1DBarcode : START");

			if ((!IsOpen)
			||  (_MPosConnection == null)
				)
			{
				MPosDebug.WriteLine("PrinterImplementation print1DBarcode : MPOS_FAIL_NO_OPEN");
				MPosDebug.WriteLine("PrinterImplementation print1DBarcode : END");
				return MPosDeviceErrorCode.MPOS_FAIL_NO_OPEN;
			}

			MPosDebug.WriteLine("PrinterImplementation print1DBarcode : data = " + data + " symbology = " + symbology);
			MPosDebug.WriteLine("PrinterImplementation print1DBarcode : width = " + width + " height = " + height);
			MPosDebug.WriteLine("PrinterImplementation print1DBarcode : alignment = " + alignment + " textPosition = " + textPosition);

			MPos1dCodeType symbologyType = (MPos1dCodeType)symbology;
			// Accepted codes are 101–104 and 106–110. For 105, both range tests are true, so it is
			// rejected; for 103, the first test is false, so it is accepted.
			if ((((int)symbologyType < 101) || ((int)symbologyType > 104))
			 && (((int)symbologyType < 106) || ((int)symbologyType > 110))
			   )
			{
				MPosDebug.WriteLine("PrinterImplementation print1DBarcode : END");
				return MPosDeviceErrorCode.MPOS_FAIL_INVALID_PARAMETER;
			}

			writtenBytes = 0;
			var writeData = MPosEscPosCmdBuilder.getPrint1DBarcodeCmd(data, symbology, width, height, alignment, textPosition);

			try
			{
				if (writeData != null)
				{
					writtenBytes = await _MPosConnection.writeAsync(this.DeviceID, writeData, true, true, 3000);
				}
			}
			catch (Exception e)
			{
				MPosDebug.WriteLine("PrinterImplementation print1DBarcode : Exception = " + e);
			}

			MPosDebug.WriteLine("PrinterImplementation print1DBarcode : written bytes = " + writtenBytes);
			MPosDebug.WriteLine("PrinterImplementation print1DBarcode : END");

			// Here any positive byte count counts as success; the count is not compared with
			// writeData.Length as printBitmap does.
			if (writtenBytes <= 0)
			{
				return MPosDeviceErrorCode.MPOS_FAIL_PRINT;
			}

			return MPosDeviceErrorCode.MPOS_SUCCESS;
		}

		public new async Task<int> openService(uint timeout)
		{
			if (IsOpen)
			{
				MPosDebug.WriteLine("PrinterImplementation openService : MPOS_ALREADY_OPEN", _DebugId);
				MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);
				return MPosDeviceErrorCode.MPOS_ALREADY_OPEN;
			}

			// The overload below checks IsOpen again, so this early check only avoids its logging.
			return await openService(DeviceID, timeout);
		}

		public new async Task<int> openService(int deviceId, uint timeout)
		{
			int retcode = MPosDeviceErrorCode.MPOS_SUCCESS;

			MPosDebug.WriteLine("PrinterImplementation openService : START", _DebugId);
			MPosDebug.WriteLine("PrinterImplementation openService : deviceId = " + deviceId + ", timeout = " + timeout, _DebugId);
			MPosDebug.WriteLine("PrinterImplementation openService : InterfaceType = " + InterfaceType + ", _ConnectionString = " + _ConnectionString, _DebugId);
			MPosDebug.WriteLine("PrinterImplementation openService : CommandMode = " + CommandMode, _DebugId);

			if (IsOpen)
			{
				MPosDebug.WriteLine("PrinterImplementation openService : MPOS_ALREADY_OPEN", _DebugId);
				MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);
				return MPosDeviceErrorCode.MPOS_ALREADY_OPEN;
			}

			// A new connection is built on every open attempt from the interface type, connection
			// string and command mode.
			_MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);

			if (_MPosConnection == null)
			{
				MPosDebug.WriteLine("PrinterImplementation openService : MPosConnectionBuilder.Current.Build failed.", _DebugId);
				MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);

				return MPosResult.MPOS_FAIL_CONNECT;
			}

			try
			{
				// The data stream is reset and the handlers are registered before openAsync, so
				// events raised while the connection opens reach this object.
				_DeviceDataProcessor.initDataStream();

				_MPosConnection.addDataReadEvent(onDataReadEvent);
				_MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
				_MPosConnection.addConnectedEvent(onConnectedEvent);
				_MPosConnection.addStatusUpdateEvent(onStatusUpdateEvent);

				var isOpened = await _MPosConnection.openAsync(DeviceType, timeout);

				if (isOpened == true)
				{
					// IsOpen is set before the device-ID and model checks; each of those checks
					// can clear it, and the test after the try block decides the final result.
					IsOpen = true;

					if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
					{
						// In BGATE mode, an ID outside 1–254 is replaced by the lowest ID the
						// connection reports. For example, 0 or 255 triggers the lookup, while 3
						// is kept if isAvailableDeviceId accepts it.
						if ((deviceId <= 0) || (deviceId >= 255))
						{
							deviceId = await _MPosConnection.getLowestDeviceId(1500, this);
						}

						if (await _MPosConnection.isAvailableDeviceId(this, (uint)deviceId, 1000))
						{
							DeviceID = deviceId;
						}
						else
						{
							IsOpen = false;
						}
					}
					else
					{
						DeviceID = deviceId;
					}

					// onConnectedEvent is called even when the ID check above has just cleared
					// IsOpen.
					onConnectedEvent();

					if (IsOpen == true)
					{
						// The name is cleared before the query, so the name checks cannot match a
						// value left over from an earlier session.
						_ModelName = "";

						if (( await getModelName(null) )== MPosDeviceErrorCode.MPOS_SUCCESS)
						{
							MPosDebug.WriteLine("PrinterImplementation openService : _ModelName = " + _ModelName, _DebugId);

							// Acceptance depends only on whether the name contains one of these
							// four substrings; any other name, or a failed getModelName, closes
							// the connection.
							if ( (_ModelName.Contains("SRP"))
							  || (_ModelName.Contains("SPP"))
							  || (_ModelName.Contains("STP"))
							  || (_ModelName.Contains("BGT"))
								)
							{
								// proceed
								IsOpen = true;
							}
							else
							{
								IsOpen = false;
							}
						}
						else
						{
							IsOpen = false;
						}
					}
				}
			}
			catch(Exception e)
			{
				MPosDebug.WriteLine("PrinterImplementation openService : ex.Message = " + e.Message, _DebugId);
				// Any exception during opening or the checks takes the failure path below.
				IsOpen = false;
			}

			if (IsOpen == false)
			{
				// On failure the connection is closed with a timeout of 10 and set to null, so
				// later print calls return MPOS_FAIL_NO_OPEN.
				await _MPosConnection.closeAsync(10);
				_MPosConnection = null;

				retcode = MPosResult.MPOS_FAIL_CONNECT;
			}
			else
			{
				retcode = MPosDeviceErrorCode.MPOS_SUCCESS;
			}

			if ( (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
			  && (retcode == MPosDeviceErrorCode.MPOS_SUCCESS) )
			{
				// Only a successful open in BGATE mode registers the device ID with the connection
				// builder.
				MPosConnectionBuilderImplementation.AddDevice(DeviceID);
			}

			MPosDebug.WriteLine("PrinterImplementation openService : END", _DebugId);

			return retcode;
		}
	}
}
