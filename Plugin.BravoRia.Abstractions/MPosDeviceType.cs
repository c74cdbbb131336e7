/*
 * Device kinds passed to IMPosDeviceFactory.createDevice and IMPosConnection.openAsync. The values
 * are spaced apart rather than consecutive.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosDeviceType
    {
        MPOS_DEVICE_CONFIG = 0,
        MPOS_DEVICE_LABEL_PRINTER = 1,
        MPOS_DEVICE_PRINTER = 10,
        MPOS_DEVICE_HID = 20,
        MPOS_DEVICE_MSR = 30,
        MPOS_DEVICE_SCANNER = 40,
        MPOS_DEVICE_RFID = 60,
        MPOS_DEVICE_DALLAS_KEY = 70,
        MPOS_DEVICE_NFC = 80,
        MPOS_DEVICE_DISPLAY = 110,
        MPOS_DEVICE_USB_TO_SERIAL = 120,
        MPOS_DEVICE_SCALE = 130
    }
}
