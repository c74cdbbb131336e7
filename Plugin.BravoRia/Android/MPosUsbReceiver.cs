/*
 * Handles Android USB broadcasts. When a device is attached and access is not yet held, it asks
 * the USB manager for permission and has the reply sent back to this same receiver under a custom
 * action. It then shows a short toast saying whether access was granted. Detach broadcasts match
 * the filter but take no branch.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.Widget;

namespace Plugin.BravoRia
{
    [IntentFilter(new[] {
        UsbManager.ActionUsbDeviceAttached,
        UsbManager.ActionUsbDeviceDetached,
        MPosUsbReceiver.mpos_device_permission })]
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class MPosUsbReceiver : BroadcastReceiver
    {
        // This action string is also listed in the intent filter, which is how the permission
        // reply reaches OnReceive.
        internal const string mpos_device_permission = "Plugin.BravoRia.ACTION_USB_PERMISSION";

        public override void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;

            if (UsbManager.ActionUsbDeviceAttached.Equals(action))
            {
                UsbDevice device = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
                if (device != null)
                {
                    UsbManager usbManager = (UsbManager)context.GetSystemService(Context.UsbService);
                    var pendingIntent = PendingIntent.GetBroadcast(context, 0, new Intent(mpos_device_permission), PendingIntentFlags.Immutable);

                    // If permission is already held, no request is made and no toast appears.
                    if (!usbManager.HasPermission(device))
                    {
                        usbManager.RequestPermission(device, pendingIntent);
                    }
                }
            }
            else if (mpos_device_permission.Equals(action))
            {
                // If the extra is absent, the default of true makes the connected toast show.
                bool granted = intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, true);
                if (granted)
                {
                    Toast.MakeText(context, "USB device connected", ToastLength.Short).Show();
                }
                else
                {
                    Toast.MakeText(context, "Permission denied for USB device", ToastLength.Short).Show();
                }
            }
        }
    }
}
