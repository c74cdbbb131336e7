namespace Plugin.BravoRia.Abstractions
{
    public class MposConnectionInformation
    {
        public MPosInterfaceType IntefaceType { get; set; }
        public string Name { get; set; }
        public string BluetoohDeviceId { get; set; }
        public string MacAddress { get; set; }
        public string IpAddress { get; set; }
        public string PortNumber { get; set; }

        // What the connection takes for this device: the MAC for Bluetooth, ip:port for a network device.
        public string Address
        {
            // Every interface but Bluetooth, None included, gets ip:port. A null string joins as
            // empty, so with both parts null the result is just ":".
            get { return IntefaceType == MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH ? MacAddress : IpAddress + ":" + PortNumber; }
        }
    }
}
