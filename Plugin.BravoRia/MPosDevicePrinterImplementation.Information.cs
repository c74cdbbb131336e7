/*
 * Sends printer command bytes over the open _MPosConnection and reads replies through
 * _DeviceDataProcessor, returning MPosResult codes instead of throwing. The query methods write a
 * request, then wait up to 1500 ms for the reply, decode it as trimmed ASCII and cache it in a
 * field before passing it to the caller's delegate. Except for initializePrinter and
 * getPrintImageData, every method first checks IsOpen and the connection and returns
 * MPOS_FAIL_NO_OPEN without writing. getPrintImageData only builds command bytes from a bitmap and
 * never writes them.
 */
using System;
using System.Text;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
	internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
	{
		/// <summary>
		/// Returns MPOS_SUCCESS only when writeAsync reports all four command bytes written; any
		/// shorter count gives MPOS_FAIL.
		/// </summary>
		public async System.Threading.Tasks.Task<int> cutPaper(bool feed, bool fullCut)
		{
			MPosDebug.WriteLine("PrinterImplementation cutPaper : START");
			if (!IsOpen || _MPosConnection == null)
			{
				MPosDebug.WriteLine("PrinterImplementation cutPaper : MPOS_FAIL_NO_OPEN");
				MPosDebug.WriteLine("PrinterImplementation cutPaper : END");
				return MPosResult.MPOS_FAIL_NO_OPEN;
			}

			// Only the third byte varies with the flags. For example, feed true and fullCut false
			// send {0x1d, 0x56, 0x42, 0x00}, while feed false and fullCut true keep the initial
			// {0x1d, 0x56, 0x00, 0x00}.
			byte[] data = {0x1d, 0x56, 0x00, 0x00};
			if (feed)
			{
				if (fullCut)
				{
					data[2] = 0x41;
				}
				else if (!fullCut)
				{
					data[0] = 0x1d;
					data[2] = 0x42; // GS V B
				}
			}
			else
			{
				if (fullCut)
				{
					data[2] = 0x00;
				}
				else if (!fullCut)
				{
					data[0] = 0x1d;
					data[2] = 0x01; // GS V 1
				}
			}


			// The write waits up to 3000 ms and resolves to a byte count that is compared with
			// data.Length below.
			int resultLength = await _MPosConnection.writeAsync(   DeviceID,
																	data,
																	true,
																	true,
																	3000);

			MPosDebug.WriteLine("PrinterImplementation cutPaper : written bytes = " + resultLength);
			MPosDebug.WriteLine("PrinterImplementation cutPaper : END", _DebugId);

			if (resultLength == data.Length)
			{
				return MPosResult.MPOS_SUCCESS;
			}

			return MPosResult.MPOS_FAIL;
		}

		/// <summary>
		/// Passes caller bytes straight to the printer. Null data writes nothing, leaves
		/// resultLength at 0 and so returns MPOS_FAIL. Unlike cutPaper, any positive written count
		/// counts as success, even a partial write.
		/// </summary>
		public async System.Threading.Tasks.Task<int> directIO(byte[] data)
		{
			MPosDebug.WriteLine("PrinterImplementation directIO : START", _DebugId);

			if (!IsOpen || _MPosConnection == null)
			{
				MPosDebug.WriteLine("PrinterImplementation directIO : MPOS_FAIL_NO_OPEN", _DebugId);
				MPosDebug.WriteLine("PrinterImplementation directIO : END", _DebugId);
				return MPosResult.MPOS_FAIL_NO_OPEN;
			}

			int resultLength = 0;
			if (data != null)
			{
				MPosDebug.WriteLine("PrinterImplementation directIO : data.Length = " + data.Length, _DebugId);
				resultLength = await _MPosConnection.writeAsync(DeviceID,
																data,
																true,
																true,
																3000);

				MPosDebug.WriteLine("PrinterImplementation directIO : written bytes = " + resultLength, _DebugId);

				// If either two-byte pattern appears anywhere in the outgoing bytes, a reply is
				// expected. The reply is read from offset 0 with a 1500 ms limit and raised
				// through _dataEvent, if a handler is attached, instead of being returned.
				if (MPosByteArrayHelper.searchBytePattern(new byte[] { 0x1d, 0x49}, data).Count +
					MPosByteArrayHelper.searchBytePattern(new byte[] { 0x10, 0x04 }, data).Count > 0)
				{
					_DeviceDataProcessor.getDataFromMemoryStream(0, (byte[] dataArray) =>
					{
						_dataEvent?.Invoke(dataArray);
					}, 1500);
				}
			}
		
			MPosDebug.WriteLine("PrinterImplementation directIO : END", _DebugId);
			if (resultLength <= 0)
				return MPosResult.MPOS_FAIL;

			return MPosResult.MPOS_SUCCESS;
		}

		public async System.Threading.Tasks.Task<int> getCodePageName(Action<String> cpNameDelegate)
		{
			MPosDebug.WriteLine("PrinterImplementation getCodePageName : START");

			if (!IsOpen || _MPosConnection == null)
			{
				MPosDebug.WriteLine("PrinterImplementation getCodePageName : MPosResult.MPOS_FAIL_NO_OPEN");
				MPosDebug.WriteLine("PrinterImplementation getCodePageName : END");
				return MPosResult.MPOS_FAIL_NO_OPEN;
			}

			byte[] data = { 0x1d, 0x49, 0x45, 0x1d, 0x49, 0x42 }; // GS I E GS I B
			// Writes the two-command request and reads a reply only when writeAsync reports a
			// non-zero count; otherwise the cached field is used as it stands.
			if (await _MPosConnection.writeAsync(DeviceID,
													data,
													true,
													true,
													3000) != 0)
			{
				// A null reply leaves _CodePageName unchanged, so a name cached by an earlier call
				// can still be reported as success.
				byte[] array = await _DeviceDataProcessor.getDataFromMemoryStream(new byte[1], 1500);

				if (array != null)
				{
					_CodePageName = Encoding.ASCII.GetString(array).Trim();
				}
			}
			MPosDebug.WriteLine("PrinterImplementation getCodePageName : _CodePageName = " + _CodePageName, _DebugId);
			MPosDebug.WriteLine("PrinterImplementation getCodePageName : END");

			// An empty or never-filled name fails without calling the delegate.
			if (string.IsNullOrEmpty(_CodePageName))
				return MPosResult.MPOS_FAIL;

			cpNameDelegate?.Invoke(_CodePageName);

			return MPosResult.MPOS_SUCCESS;
		}

		public async System.Threading.Tasks.Task<int> getFirmwareVersion(Action<String> versionDelegate)
		{
			MPosDebug.WriteLine("PrinterImplementation getFirmwareVersion : START");

			if (!IsOpen || _MPosConnection == null)
			{
				MPosDebug.WriteLine("PrinterImplementation getFirmwareVersion : MPosResult.MPOS_FAIL_NO_OPEN");
				MPosDebug.WriteLine("PrinterImplementation getFirmwareVersion : END");
				return MPosResult.MPOS_FAIL_NO_OPEN;
			}

			byte[] data = { 0x1d, 0x49, 0x41, 0x1d, 0x49, 0x42 }; // GS I A GS I B
			if (await _MPosConnection.writeAsync(DeviceID,
													data,
													true,
													true,
													3000) != 0)
			{
				// Same flow as getCodePageName, but the reply is cached in _FirmwareVersion, and
				// an earlier cached value likewise survives a missing reply.
				byte[] array = await _DeviceDataProcessor.getDataFromMemoryStream(new byte[1], 1500);

				if (array != null)
				{
					_FirmwareVersion = Encoding.ASCII.GetString(array).Trim();
				}
			}
			MPosDebug.WriteLine("PrinterImplementation getFirmwareVersion : _FirmwareVersion = " + _FirmwareVersion, _DebugId);
			MPosDebug.WriteLine("PrinterImplementation getFirmwareVersion : END");

			if (string.IsNullOrEmpty(_FirmwareVersion))
				return MPosResult.MPOS_FAIL;

			versionDelegate?.Invoke(_FirmwareVersion);

			return MPosResult.MPOS_SUCCESS;
		}

		public async System.Threading.Tasks.Task<int> getModelName(Action<String> modelDelegate)
		{
			MPosDebug.WriteLine("PrinterImplementation getModelName : START");

			if (!IsOpen || _MPosConnection == null)
			{
				MPosDebug.WriteLine("PrinterImplementation getModelName : MPosResult.MPOS_FAIL_NO_OPEN");
				MPosDebug.WriteLine("PrinterImplementation getModelName : END");
				return MPosResult.MPOS_FAIL_NO_OPEN;
			}

			// The request is three commands written in one call, and the reply is read back as a
			// single ASCII string.
			byte[] data = { 0x1d, 0x61, 0xff, 0x1d, 0x49, 0x43, 0x1d, 0x49, 0x42 };
			if (await _MPosConnection.writeAsync(DeviceID,
													data,
													true,
													true,
													3000) != 0)
			{
				// Only this query guards the read, turning an exception into MPOS_FAIL before the
				// cached-name check runs.
				try
				{
					byte[] array = await _DeviceDataProcessor.getDataFromMemoryStream(new byte[1], 1500);

					if (array != null)
					{
						_ModelName = Encoding.ASCII.GetString(array).Trim();
						MPosDebug.WriteLine("PrinterImplementation getModelName : _ModelName = " + _ModelName, _DebugId);
					}
				} catch (Exception e)
				{
					MPosDebug.WriteLine("PrinterImplementation getModelName : ex = " + e.Message);
					return MPosResult.MPOS_FAIL;
				}
			}

			MPosDebug.WriteLine("PrinterImplementation getModelName : END");

			if (string.IsNullOrEmpty(_ModelName))
				return MPosResult.MPOS_FAIL;

			modelDelegate?.Invoke(_ModelName);

			return MPosResult.MPOS_SUCCESS;
		}

		/// <summary>
		/// Reports MPOS_FAIL_NOT_SUPPORT unconditionally and sends nothing to the printer.
		/// </summary>
		public async System.Threading.Tasks.Task<int> initializePrinter()
		{
			return MPosResult.MPOS_FAIL_NOT_SUPPORT;
		}

		public async System.Threading.Tasks.Task<byte[]> getPrintImageData(
			Windows.UI.Xaml.Media.Imaging.WriteableBitmap wb,
			int width, int compressType, int alignment, bool isDithering, int threshold)
		{
			MPosDebug.WriteLine("PrinterImplementation getPrintImageData : START");
			MPosDebug.WriteLine("PrinterImplementation getPrintImageData : WriteableBitmap");

			uint[] imageSize = new uint[2];
			byte[] pixelData = null;
			byte[] printCmdData = null;
			Windows.Storage.StorageFile tempFile = null;

			Guid BitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.BmpEncoderId;
			Guid BitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.BmpDecoderId;


			// A null bitmap returns null rather than a result code, so callers must check the
			// returned array.
			if (wb == null)
			{
				MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END");
				return null;
			}


			// Tries up to six encoder and decoder pairs in order, BMP first and JPEG XR last, and
			// stops at the first pair that yields pixel data. If all six fail, printCmdData stays
			// null and null is returned.
			for (int i = 0; i < 6; i++)
			{
				switch (i)
				{
					case 0:
						BitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.BmpEncoderId;
						BitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.BmpDecoderId;
						break;
					case 1:
						BitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId;
						BitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.PngDecoderId;
						break;
					case 2:
						BitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.JpegEncoderId;
						BitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.JpegDecoderId;
						break;
					case 3:
						BitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.GifEncoderId;
						BitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.GifDecoderId;
						break;
					case 4:
						BitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.TiffEncoderId;
						BitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.TiffDecoderId;
						break;
					case 5:
						BitmapEncoderGuid = Windows.Graphics.Imaging.BitmapEncoder.JpegXREncoderId;
						BitmapDecoderGuid = Windows.Graphics.Imaging.BitmapDecoder.JpegXRDecoderId;
						break;

				}
				// Each attempt round-trips the bitmap through a temporary file. imageSize is
				// handed to getResizedPixelData, and its two entries are then used as the image
				// dimensions. The temp file is deleted only when it was created.
				tempFile = await MPosImagePrintCommand.writeableBitmapToStorageFile(wb, BitmapEncoderGuid);
				if (tempFile != null)
				{
					pixelData = await MPosImagePrintCommand.getResizedPixelData(tempFile, BitmapDecoderGuid, width, imageSize);
					await MPosImagePrintCommand.deleteTempImageFile();
				}

				// In page mode compressType is forced to 0, so the plain getGSv0Cmd builder is
				// used whatever the caller asked for.
				compressType = _PageModeInOut ? 0 : compressType;
				if (pixelData != null)
				{
					// 1 selects the RLE builder and 2 the LZMA builder. Any other value, including
					// negative ones, falls back to getGSv0Cmd.
					if (compressType == 1)
					{
						printCmdData = MPosImagePrintCommand.getRleCmd(pixelData, imageSize[0], imageSize[1], 50, alignment, isDithering, threshold);
					}
					else if (compressType == 2)
					{
						printCmdData = MPosImagePrintCommand.getLZMACmd(pixelData, imageSize[0], imageSize[1], 50, alignment, isDithering, threshold);
					}
					else
					{
						printCmdData = MPosImagePrintCommand.getGSv0Cmd(pixelData, imageSize[0], imageSize[1], 50, alignment, isDithering, threshold);
					}
					// Leaves the format loop after the first successful conversion, so later
					// formats are never tried.
					break;
				}
			}

			MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END");
			return printCmdData;
		}
	}
}
