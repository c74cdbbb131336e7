/*
 * Turns a requested MPosDeviceType into a new controller object. Each device gets the next value
 * of a static counter, shared by every factory instance, as its unique ID. The input is first
 * checked against the enum's defined values, so an undefined cast value returns null before any ID
 * is used. Configuration and printer devices receive the enum value itself, while the other
 * controllers receive its integer form.
 */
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
            // Stays null unless a case below assigns it, so a defined type with no matching case
            // also returns null.
            MPosControllerDevices device = null;

            MPosDebug.WriteLine("createDevice : START");
            MPosDebug.WriteLine("createDevice : deviceType = " + deviceType.ToString());

            // Compares the raw integer against every defined member. For example,
            // (MPosDeviceType)999 matches none and exits here with no ID consumed.
            if (false == Enum.GetValues(typeof(MPosDeviceType))
                             .Cast<int>().Any(x => x == (int)deviceType))
            {
                MPosDebug.WriteLine("createDevice : END");
                return null;
            }

            // Each case post-increments the counter, so the first device created gets ID 256 and
            // the next gets 257. Only a created device advances it.
            switch (deviceType)
            {
                case MPosDeviceType.MPOS_DEVICE_CONFIG:
                    device = new MposConfigurationImplementation(deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.MPOS_DEVICE_LABEL_PRINTER:
                    device = new MPosDeviceLabelPrinterImplementation(deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.MPOS_DEVICE_PRINTER:
                    device = new MPosDevicePrinterImplementation(deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.MPOS_DEVICE_HID:
                    device = new MPosControllerHIDImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.MPOS_DEVICE_MSR:
                    device = new MPosControllerMSRImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.MPOS_DEVICE_SCANNER:
                    device = new MPosControllerScannerImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.MPOS_DEVICE_RFID:
                    device = new MPosControllerRFIDImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.MPOS_DEVICE_DALLAS_KEY:
                    device = new MPosControllerDallasKeyImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.MPOS_DEVICE_NFC:
                    device = new MPosControllerNFCImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.MPOS_DEVICE_DISPLAY:
                    device = new MPosControllerBCDImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.MPOS_DEVICE_USB_TO_SERIAL:
                    device = new MPosControllerUSBSerialImplementation((int)deviceType, _uniqueDeviceId++);
                    break;

                case MPosDeviceType.MPOS_DEVICE_SCALE:
                    device = new MPosControllerScaleImplementation((int)deviceType, _uniqueDeviceId++);
                    break;
                // Leaves the counter unchanged and device null.
                default:
                    break;
            }

            MPosDebug.WriteLine("createDevice : END");

            // The caller receives either a new, not yet opened controller or null, and must check
            // for null.
            return device;
        }
    }
}
