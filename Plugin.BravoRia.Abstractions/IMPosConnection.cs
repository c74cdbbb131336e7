/*
 * Declares the link a device controller uses to reach hardware. It covers connection properties,
 * async open, close, write and read, callbacks for status, data, connect, disconnect and
 * device-list changes, device-id queries, and a stored byte buffer. Every async call has a default
 * timeout, and only the read and write timeouts name milliseconds as their unit. Callbacks are
 * attached and detached in add/remove pairs that take the same delegate type.
 */
using System;
using System.Threading.Tasks;

namespace Plugin.BravoRia.Abstractions
{
    /**
    *  @brief an interface for interfacing with printers etc.
    */
    public interface IMPosConnection
    {
        MPosInterfaceType _ConnectionType { get; }
        MPosCommandMode _CommandMode { get; set; }
        String _ConnectionInfo { get; set; }
        bool _PageModeInOut { get; set; }
        bool _TransactionModeInOut { get; set; }

        bool isConnected();
        Task<bool> openAsync(MPosDeviceType deviceType, uint timeout = 10);
        Task<bool> closeAsync(uint timeout = 10);
        /// <summary>
        /// Takes the target device id and the raw bytes. storeData and addBgtHeader default to
        /// true, so an unstored, header-free write must pass false for both.
        /// </summary>
        Task<int> writeAsync(int deviceId, byte[] data, bool storeData = true, bool addBgtHeader = true, uint timeoutInmilliseconds = 3000);
        Task<byte[]> readAsync(uint timeoutInmilliseconds = 3000);

        void addStatusUpdateEvent(Action<int, byte[]> statusDelegate);
        void removeStatusUpdateEvent(Action<int, byte[]> statusDelegate);
        void addDataReadEvent(Action<int, byte[]> dataDelegate);
        void removeDataReadEvent(Action<int, byte[]> dataDelegate);
        void addDisconnectedEvent(Action disconnectedDelegate);
        void removeDisconnectedEvent(Action disconnectedDelegate);
        void addConnectedEvent(Action connectedDelegate);
        void removeConnectedEvent(Action connectedDelegate);
        void addDeviceListUpdateEvent(Action<int[]> devListDelegate);
        void removeDeviceListUpdateEvent(Action<int[]> devListDelegate);

        Task<bool> isAvailableDeviceId(object deviceType, uint deviceId, uint timeout = 1000);
        Task<int> getLowestDeviceId(uint timeout = 1000, object deviceType = null);

        void setBufferStored(byte[] data, bool addHeaer = true);
        byte[] getBufferStored();
        int[] getAllDeviceId();

        Task<int> clearBufferStored(int deviceId);
    }
}
