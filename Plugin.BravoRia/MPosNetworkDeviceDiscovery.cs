/*
 * Finds devices on the local network by broadcasting a UDP probe from each matching adapter and
 * collecting the replies into one static collection shared by every instance. startDiscover clears
 * that collection and walks the host's host names. For adapters whose IanaInterfaceType is 6 or
 * 71, it awaits sendMessage with a probe text and ports chosen by InterfaceType. sendMessage holds
 * a static semaphore while it binds a socket, broadcasts, and waits until replies stop or
 * SearchTime runs out. Replies go through socketOnMessageReceived to networkInfoReceived, which
 * parses either reply format and adds new MAC addresses on the UI dispatcher.
 */
using System;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Windows.Networking.Connectivity;
using System.Collections.ObjectModel;
using Plugin.BravoRia.Abstractions;
using Windows.UI.Core;
using Windows.ApplicationModel.Core;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Threading;


namespace Plugin.BravoRia
{
	internal class MPosNetworkDeviceDiscovery
	{
		public int SearchTime { get; set; }
		public MPosInterfaceType InterfaceType { get; set; }

		/// <summary>
		/// Cleared at the start of every discovery and filled by networkInfoReceived, so it holds
		/// the results of the most recent run by any instance.
		/// </summary>
		public static ObservableCollection<MposConnectionInformation> networkDeviceCollection = new ObservableCollection<MposConnectionInformation>();
		/// <summary>
		/// Count of one serializes sendMessage across all instances, so only one probe socket is
		/// bound and listening at a time.
		/// </summary>
		static private SemaphoreSlim _SocketSemaphore = new SemaphoreSlim(1, 1);

		/// <summary>
		/// time is in seconds and caps the reply wait loop in sendMessage for each probed adapter.
		/// </summary>
		public MPosNetworkDeviceDiscovery(MPosInterfaceType type, int time = 2)
		{
			this.InterfaceType = type;
			this.SearchTime = time;
		}

		/// <summary>
		/// Probes run one after another, so a run can last up to SearchTime multiplied by the
		/// number of matching host names. Exceptions for one host name are logged and the loop
		/// moves on, and the result is true in every case.
		/// </summary>
		public async Task<bool> startDiscover()
		{
			MPosNetworkDeviceDiscovery.networkDeviceCollection.Clear();
			foreach (var hostname in NetworkInformation.GetHostNames())
			{
				try
				{
					if (hostname.IPInformation != null)
					{
						MPosDebug.WriteLine("StartDiscover : DisplayName = " + hostname.DisplayName);
						MPosDebug.WriteLine("StartDiscover : IanaInterfaceType = " + hostname.IPInformation.NetworkAdapter.IanaInterfaceType);
						// An adapter that appears under several host names, such as one IPv4 and
						// one IPv6 address, is probed once per host name.
						switch (hostname.IPInformation.NetworkAdapter.IanaInterfaceType)
						{
							case 6:
							case 71:
								// Any other InterfaceType value sends nothing, so the collection
								// stays empty.
								if (this.InterfaceType == MPosInterfaceType.MPOS_INTERFACE_ETHERNET)
								{
									await this.sendMessage("FIND", 48780, 48781, hostname.IPInformation.NetworkAdapter);
								}
								else if (this.InterfaceType == MPosInterfaceType.MPOS_INTERFACE_WIFI)
								{
									await this.sendMessage("__[I_F]__[PRT_REG]", 9000, 3337, hostname.IPInformation.NetworkAdapter);
								}
								break;
							default:
								break;
						}
					}
				}
				catch (Exception ex)
				{
					MPosDebug.WriteLine("StartDiscover : ex.Message = " + ex.Message);
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the bytes written, or 0 when connectivity is None or an exception occurs before
		/// the write completes.
		/// </summary>
		private async Task<uint> sendMessage(string message, int localPort, int remotePort, NetworkAdapter adapter = null)
		{
			uint writtenBytes = 0;
			MPosDebug.WriteLine("sendMessage : START");
			DatagramSocket listenerSocket;
			DataWriter writer;
			// Taken before the socket exists. The finally block releases it on every path,
			// including the early return for no connectivity.
			await MPosNetworkDeviceDiscovery._SocketSemaphore.WaitAsync();
			listenerSocket = new DatagramSocket();
			// Attached before binding and sending, so replies that arrive right after the
			// broadcast are not missed.
			listenerSocket.MessageReceived += socketOnMessageReceived;
			writtenBytes = 0;
			try
			{
				if (adapter == null)
				{
					await listenerSocket.BindServiceNameAsync(localPort.ToString());
				}
				else
				{
					await listenerSocket.BindServiceNameAsync(localPort.ToString(), adapter);
					var profile = await adapter.GetConnectedProfileAsync();

					if (profile != null)
					{
						var connectivityLevel = profile.GetNetworkConnectivityLevel();
						MPosDebug.WriteLine("sendMessage : NetworkConnectivityLevel = " + connectivityLevel);
						if (connectivityLevel == NetworkConnectivityLevel.None)
						{
							return 0;
						}
					}
				}

				// Sends to the limited broadcast address, so every host on the adapter's segment
				// receives the probe on remotePort.
				using (var outputStream = await listenerSocket.GetOutputStreamAsync(new HostName("255.255.255.255"), remotePort.ToString()))
				{
					using (writer = new DataWriter(outputStream))
					{
						writer.WriteBytes(Encoding.UTF8.GetBytes(message));
						writtenBytes = await writer.StoreAsync();
						MPosDebug.WriteLine("SendMessage : writtenBytes = " + writtenBytes.ToString());
						await writer.FlushAsync();
						// Detaching keeps the writer's disposal from closing outputStream, which
						// the outer using disposes instead.
						writer.DetachStream();
					}
				}
				if (writtenBytes > 0)
				{
					Stopwatch stopWatch = new Stopwatch();
					stopWatch.Start();

					// Polls every 100 ms and stops early once the list is non-empty, the last 100
					// ms added nothing, and at least 500 ms have passed. With a single reply at
					// 150 ms, the loop breaks at about 600 ms. With no replies, it runs the full
					// SearchTime. The count is shared, so devices found through an earlier adapter
					// in the same run also allow an early stop.
					do
					{
						var beforeCount = networkDeviceCollection.Count;
						await Task.Delay(100);
						var ts = stopWatch.Elapsed;
						if (beforeCount > 0 && beforeCount == networkDeviceCollection.Count && ts.TotalMilliseconds >= 500)
						{
							break;
						}
					} while (stopWatch.Elapsed.TotalSeconds < this.SearchTime);

					MPosDebug.WriteLine("sendMessage : end");
					stopWatch = null;
				}
			}
			catch (Exception ex)
			{
				MPosDebug.WriteLine("sendMessage : ex.Message = " + ex.Message);
			}
			finally
			{
				MPosDebug.WriteLine("sendMessage : _SocketSemaphore.Release, listenerSocket.Dispose");
				MPosNetworkDeviceDiscovery._SocketSemaphore.Release();
				listenerSocket.Dispose();
			}
			MPosDebug.WriteLine("sendMessage : END");
			return writtenBytes;
		}

		private void socketOnMessageReceived(DatagramSocket socket, DatagramSocketMessageReceivedEventArgs eventArguments)
		{
			MPosDebug.WriteLine("SocketOnMessageReceived : START");
			try
			{
				// Empty datagrams are ignored. Otherwise the whole payload is copied and parsed.
				uint bufLength = eventArguments.GetDataReader().UnconsumedBufferLength;
				if (bufLength > 0)
				{
					MPosDebug.WriteLine("SocketOnMessageReceived : bufLength = " + bufLength.ToString());
					byte[] bytes = new Byte[bufLength];
					eventArguments.GetDataReader().ReadBytes(bytes);
					this.networkInfoReceived(bytes);
				}
			}
			catch (Exception ex)
			{
				MPosDebug.WriteLine("SocketOnMessageReceived : ex = " + ex.Message);
			}
			MPosDebug.WriteLine("SocketOnMessageReceived : END");
		}

		/// <summary>
		/// Being async void, any exception thrown here does not reach the try block in
		/// socketOnMessageReceived. Datagrams that match neither prefix are dropped.
		/// </summary>
		private async void networkInfoReceived(byte[] byData)
		{
			MPosDebug.WriteLine("networkInfoReceived : START");
			if (byData != null)
			{
				if (byData.Length >= 30 && byData[0] == 'I' && byData[1] == 'M' && byData[2] == 'I' && byData[3] == 'N')   //Ethernet Information
				{
					var receivedNetworkInfo = new MPosEthernetInfo(byData);
					MposConnectionInformation connectionInfo = new MposConnectionInformation();
					connectionInfo.IntefaceType = MPosInterfaceType.MPOS_INTERFACE_ETHERNET;
					for (int inx = 0; inx < 4; inx++)
					{
						connectionInfo.IpAddress += receivedNetworkInfo.Ip[inx] + ".";
					}

					for (int inx = 0; inx < 6; inx++)
					{
						// Each MAC byte becomes two uppercase hex digits followed by a colon, and
						// the final colon is removed below.
						connectionInfo.MacAddress += receivedNetworkInfo.MacAddr[inx].ToString("X2") + ":";
					}

					MPosDebug.WriteLine("networkInfoReceived : IpAddress = " + connectionInfo.IpAddress + ", MacAddress = " + connectionInfo.MacAddress);

					connectionInfo.IpAddress = connectionInfo.IpAddress.Remove(connectionInfo.IpAddress.Length - 1, 1);
					connectionInfo.MacAddress = connectionInfo.MacAddress.Remove(connectionInfo.MacAddress.Length - 1, 1);
					// Port bytes are read high byte first. For example, 0x23 and 0x8C give
					// 35*256+140 = 9100.
					connectionInfo.PortNumber = ((receivedNetworkInfo.Port[0] * 256) + receivedNetworkInfo.Port[1]).ToString();
					connectionInfo.Name = "Ethernet (" + connectionInfo.MacAddress + ")";

					// The duplicate check and the add both run on the main view's dispatcher, so
					// two replies from one MAC address produce a single entry.
					await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
					{
						if (!networkDeviceCollection.Any(x => x.MacAddress == connectionInfo.MacAddress))
						{
							MPosDebug.WriteLine("networkInfoReceived : NO SAME MAC ADDRESS");
							networkDeviceCollection.Add(connectionInfo);
						}
					});
				}
				else if (byData.Length >= 47 && byData[0] == '_' && byData[1] == '_' && byData[2] == '[' && byData[3] == 'I' && byData[4] == '_' && byData[5] == 'F' && byData[6] == ']' && byData[7] == '_' && byData[8] == '_' && byData[9] == '[' && byData[10] == 'R' && byData[11] == 'E' && byData[12] == 'G' && byData[13] == '_' && byData[14] == 'R' && byData[15] == 'S' && byData[16] == 'P' && byData[17] == ']')   //Wi-Fi Dongle Information
				{
					// Accepted only when the datagram is at least 47 bytes long and begins with
					// the 18 characters "__[I_F]__[REG_RSP]". Parsing is left to MPosWifiInfo.
					MPosWifiInfo receivedNetworkInfo = new MPosWifiInfo(byData);
					MposConnectionInformation connectionInfo = new MposConnectionInformation();
					connectionInfo.IntefaceType = MPosInterfaceType.MPOS_INTERFACE_WIFI;
					for (int inx = 0; inx < 4; inx++)
					{
						connectionInfo.IpAddress += receivedNetworkInfo.Ip[inx] + ".";
					}

					for (int inx = 0; inx < 6; inx++)
					{
						connectionInfo.MacAddress += receivedNetworkInfo.MacAddr[inx].ToString("X2") + ":";
					}

					connectionInfo.IpAddress = connectionInfo.IpAddress.Remove(connectionInfo.IpAddress.Length - 1, 1);
					connectionInfo.MacAddress = connectionInfo.MacAddress.Remove(connectionInfo.MacAddress.Length - 1, 1);
					connectionInfo.PortNumber = ((receivedNetworkInfo.Port[0] * 256) + receivedNetworkInfo.Port[1]).ToString();
					connectionInfo.Name = "WiFi (" + connectionInfo.MacAddress + ")";

					// When a system name is present, it replaces the default name. Bytes are taken
					// up to the first zero, or the whole array when there is none, then decoded as
					// ASCII and trimmed, and the MAC is appended with no space, as in
					// "Name(0A:1B:...)".
					if (receivedNetworkInfo.SystemName != null)
					{
						connectionInfo.Name = "";
						int endOfChar = 0;
						foreach (byte bch in receivedNetworkInfo.SystemName)
						{
							if (bch == 0)
							{
								break;
							}
							endOfChar++;
						}
						byte[] systemNameBytes = new byte[endOfChar];
						MPosDebug.WriteLine("networkInfoReceived : endOfChar = " + endOfChar.ToString());
						Array.Copy(receivedNetworkInfo.SystemName, systemNameBytes, systemNameBytes.Length);
						connectionInfo.Name = Encoding.ASCII.GetString(systemNameBytes);
						connectionInfo.Name = connectionInfo.Name.Trim();
						connectionInfo.Name += "(" + connectionInfo.MacAddress + ")";
					}

					// Uses the same MAC-based duplicate check as the Ethernet branch.
					await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
					{
						if (!networkDeviceCollection.Any(x => x.MacAddress == connectionInfo.MacAddress))
						{
							MPosDebug.WriteLine("networkInfoReceived : Wi-Fi Name = " + connectionInfo.Name + ", Address = " + connectionInfo.Address);
							networkDeviceCollection.Add(connectionInfo);
						}
					});
				}
				MPosDebug.WriteLine("networkInfoReceived : END");
			}
			return;
		}

	}
}
