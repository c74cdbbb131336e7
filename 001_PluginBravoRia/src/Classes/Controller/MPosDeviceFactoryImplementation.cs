namespace Plugin.BravoRia
{

    using System.Linq;
    using Plugin.BravoRia.Abstractions;
    using System;

    /// <summary>
    /// Plugin BravoRia for Xamarin and Windows.
    /// </summary>
    public class MPosDeviceFactoryImplementation : IMPosDeviceFactory
    {

        /// <summary>
        /// uniqueDeviceId.
        /// </summary>
        private static int _uniqueDeviceId = 256;

        /// <summary>
        /// createDevice.
        /// </summary>
        /// <param name="deviceType">deviceType.</param>
        /// <returns>MPosControllerDevices.</returns>
        public MPosControllerDevices createDevice(MPosDeviceType deviceType)
        {
            MPosControllerDevices device = null;

            MPosDebug.WriteLine("createDevice : START");
            MPosDebug.WriteLine("createDevice : deviceType = " + deviceType.ToString());

            if (false == Enum.GetValues(typeof(MPosDeviceType))
                             .Cast<int>().Any(x => x == (int)deviceType))
            {
                MPosDebug.WriteLine("createDevice : END");
                return null;
            }

            switch (deviceType)
            {
                case MPosDeviceType.Configuration:
                    device = new MposConfigurationImplementation(deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.LabelPrinter:
                    device = new MPosDeviceLabelPrinterImplementation(deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.Printer:
                    device = new MPosDevicePrinterImplementation(deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.HID:
                    device = new MPosControllerHIDImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.MSR:
                    device = new MPosControllerMSRImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.Scanner:
                    device = new MPosControllerScannerImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.RFID:
                    device = new MPosControllerRFIDImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.DallasKey:
                    device = new MPosControllerDallasKeyImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.NFC:
                    device = new MPosControllerNFCImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.BarcodeReader:
                    device = new MPosControllerBCDImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.UsbSerial:
                    device = new MPosControllerUSBSerialImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.Scale:
                    device = new MPosControllerScaleImplementation((int)deviceType, _uniqueDeviceId++);
                    break;
                default:
                    break;
            }

            MPosDebug.WriteLine("createDevice : END");

            return device;
        }
    }
}
