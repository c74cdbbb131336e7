/*
 * Base contract that the printer, label printer, display and config interfaces extend. It holds
 * identity and state properties, and opens or closes the service with or without an explicit
 * device id. It also selects the command mode and interface, sets the transaction mode, and passes
 * raw bytes through; incoming data and status words arrive through two events.
 */
using System;
using System.Threading.Tasks;

namespace Plugin.BravoRia.Abstractions
{
    public interface MPosControllerDevices
    {
        event Action<byte[]> dataEvent;
        event Action<uint> statusUpdateEvent;

        int DeviceID { get; }
        MPosDeviceType DeviceType { get; }
        MPosInterfaceType InterfaceType { get; }
        bool IsOpen { get; }
        MPosCommandMode CommandMode { get; }


        Task<int> openService(uint timeout = 10);
        Task<int> openService(int deviceId, uint timeout = 10);
        Task<int> closeService(uint closeTimeout = 0);

        bool isOpen();
        int selectCommandMode(int mode);
        int selectInterface(int interfaceType, string address);
        Task<int> setTransaction(int transactionMode);
        Task<int> directIO(byte[] data);
    }
}
