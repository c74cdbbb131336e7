/*
 * Tracks process-wide mPOS device registrations and hands out connection objects to callers.
 * AddDevice and RemoveDevice maintain a static list of device ids. Build creates or reuses a
 * connection depending on interface type and command mode. Direct-mode connections sit in one
 * cache slot and are reused only while connected to the same connection info. BGATE connections
 * share a single instance that is dropped once the last device is removed.
 */
using Plugin.BravoRia.Abstractions;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace Plugin.BravoRia
{
    internal class MPosConnectionBuilderImplementation
    {
        /// <summary>
        /// Last direct-mode connection built. Every RemoveDevice call clears it.
        /// </summary>
        static IMPosConnection? _connection = null;
        /// <summary>
        /// Shared BGATE-mode connection, reused across devices until the device list empties.
        /// </summary>
        static IMPosConnection? _bGateConnection = null;
        static List<MPosDeviceOpenCloseInfo> _DeviceList = new List<MPosDeviceOpenCloseInfo>();

        public static void AddDevice(int id)
        {
            // Removing first keeps ids unique, so adding id 3 twice leaves one entry.
            _DeviceList.RemoveAll(x => x.DeviceId == id);
            _DeviceList.Add(new MPosDeviceOpenCloseInfo { DeviceId = id });
            MPosDebug.WriteLine($"ConnectionBuilderImplementation AddDevice : _DeviceList.Count = {_DeviceList.Count}");
        }

        public static void RemoveDevice(int id)
        {
            _DeviceList.RemoveAll(x => x.DeviceId == id);

            // The BGATE connection is dropped only when the last device goes. For example, with
            // ids 1 and 2 registered, removing 1 keeps it.
            if (_DeviceList.Count <= 0)
            {
                MPosDebug.WriteLine($"ConnectionBuilderImplementation RemoveDevice : _DeviceList.Count = {_DeviceList.Count}");
                _bGateConnection = null;
            }

            // The direct connection is discarded on any removal, even while other devices remain.
            _connection = null;
        }

        public static int GetDeviceCount()
        {
            MPosDebug.WriteLine($"ConnectionBuilderImplementation GetDeviceCount : _DeviceList.Count = {_DeviceList.Count}");
            return _DeviceList.Count;
        }

        public static IMPosConnection? Build(MPosInterfaceType connectionType, string connectionInfo, int commandMode)
        {
            MPosDebug.WriteLine($"ConnectionBuilderImplementation Build : START");

            // Rejects integers cast to the enum that match no declared member, such as
            // (MPosInterfaceType)999, by returning null.
            if (!System.Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == (int)connectionType))
            {
                MPosDebug.WriteLine($"ConnectionBuilderImplementation Build : NOT MPosInterfaceType Member");
                MPosDebug.WriteLine($"ConnectionBuilderImplementation Build : END");
                return null;
            }

            IMPosConnection? result = null;

            switch (connectionType)
            {
                case MPosInterfaceType.MPOS_INTERFACE_WIFI:
                case MPosInterfaceType.MPOS_INTERFACE_ETHERNET:
                case MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH:
                    switch ((MPosCommandMode)commandMode)
                    {
                        case MPosCommandMode.MPOS_COMMAND_MODE_DIRECT:
                            // A new direct connection is made when none is cached or the cached
                            // one reports disconnected. Empty connectionInfo yields null and
                            // leaves the cache unchanged.
                            if (_connection == null || !_connection.isConnected())
                            {
                                if (!string.IsNullOrEmpty(connectionInfo))
                                {
                                    result = new MPosConnectionImplementation(connectionType, connectionInfo, commandMode);
                                    _connection = result;
                                }
                            }
                            else
                            {
                                // A connected cached connection is returned only for identical
                                // connectionInfo. A different target gets null rather than a
                                // second connection.
                                if (_connection._ConnectionInfo == connectionInfo)
                                {
                                    MPosDebug.WriteLine($"ConnectionBuilderImplementation Build : _byPassConnection");
                                    result = _connection;
                                }
                            }
                            break;

                        case MPosCommandMode.MPOS_COMMAND_MODE_BGATE:

                            // Once created, the BGATE connection is returned whatever
                            // connectionInfo later calls pass.
                            if (_bGateConnection == null)
                            {
                                if (!string.IsNullOrEmpty(connectionInfo))
                                {
                                    _bGateConnection = new MPosConnectionImplementation(connectionType, connectionInfo, commandMode);
                                }
                            }

                            MPosDebug.WriteLine($"ConnectionBuilderImplementation Build : _bGateConnection");

                            result = _bGateConnection;
                            break;

                        // Any other command mode or interface type falls through with result still
                        // null.
                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }

            MPosDebug.WriteLine($"ConnectionBuilderImplementation Build : END");
            return result;
        }

        internal class MPosDeviceOpenCloseInfo
        {
            public int DeviceId { get; set; } = -1;
        }
    }
}
