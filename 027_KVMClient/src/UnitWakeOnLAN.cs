/*
 * Sends Wake-on-LAN magic packets for a six-byte MAC from every IPv4 address on each non-loopback
 * interface that is up, to ports 7 and 9. Each address and port pair gets its own task, which
 * sends to the destination several times through a UDP client bound to that local address, then
 * optionally broadcasts. Socket errors are logged inside each task, so one failing interface does
 * not stop the others, and the call completes once all tasks end.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using NLog;

namespace KVMClient
{
	//https://developer.xamarin.com/recipes/ios/other_ios/wake_on_lan/wake_over_remote_subnets/
	//https://msdn.microsoft.com/en-us/library/system.net.sockets.udpclient(v=vs.110).aspx

	//http://stackoverflow.com/questions/5501775/c-sharp-wol-client

	//https://en.wikipedia.org/wiki/Wake_on_LAN

	internal class UnitWakeOnLAN
	{
		private static readonly ILogger Log = LoggerManager.GetLogger(typeof(UnitWakeOnLAN));

		//sending it to both 7 and 9 due to opinions on both online, just seemed easier than finding this info for each unit
		//but some people say 7 or 9
		//but both might be important, i see it more with newer units that use 9
		private static readonly int MaxNumberOfUnitcastAttempts = 3;
		/// <summary>
		/// Both counts apply to each task separately, not to the call as a whole.
		/// </summary>
		private static readonly int MaxNumberOfBroadcastAttempts = 20;

		public static async Task WakeUpAsync(PhysicalAddress macAddress, IPAddress destinationAddress, Boolean broadcastAlso = false)
		{
			await WakeUpAsync(macAddress.GetAddressBytes(), destinationAddress, broadcastAlso).ConfigureAwait(false);
		}

		public static async Task WakeUpAsync(Byte[] macAddress, IPAddress destinationAddress, Boolean broadcastAlso = false)
		{
			if (macAddress == null)
			{
				throw new ArgumentNullException("macAddress", "MAC Address must be specified");
			}

			if (macAddress.Length != 6)
			{
				throw new ArgumentOutOfRangeException("macAddress", "MAC Address is always 6 bytes");
			}

			if (destinationAddress == null)
			{
				throw new ArgumentNullException("destinationAddress", "Destination IP address must be specified");
			}

			// Magic packet: six 0xFF bytes followed by the MAC repeated 16 times, 6 + 96 = 102
			// bytes, built once and only read by every task.
			List<Byte> packet = new List<Byte>();
			packet.AddRange(new Byte[] { 255, 255, 255, 255, 255, 255 });

			for (Int32 i = 0; i < 16; i++)
			{
				packet.AddRange(macAddress);
			}

			List<Int32> ports = new List<Int32>() { 7, 9 };
			List<Task> tasks = new List<Task>();

			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				// If every interface is skipped, no tasks are created and the call returns without
				// sending anything.
				if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback || networkInterface.OperationalStatus != OperationalStatus.Up)
					continue;

				foreach (UnicastIPAddressInformation unicastAddress in networkInterface.GetIPProperties().UnicastAddresses)
				{
					if (unicastAddress.Address.AddressFamily != AddressFamily.InterNetwork)
						continue;

					foreach (Int32 port in ports)
					{
						// E.g. two interfaces with one IPv4 address each give four tasks, all
						// sending in parallel.
						tasks.Add(Task.Run(async () =>
						{
							Int32 wolPort = port;

							//bind to specific local network interface
							IPEndPoint localIpEndPoint = new IPEndPoint(unicastAddress.Address, 0);

							//unicast attempts
							try
							{
								// Port 0 lets the system choose the source port, so tasks sharing
								// a local address do not clash.
								using (UdpClient client = new UdpClient(localIpEndPoint))
								{
									client.Connect(destinationAddress, wolPort);

									// A 100 ms pause follows every send but the last, so unicast
									// takes about 200 ms for 3 sends and broadcast about 1.9 s for
									// 20.
									for (Int32 iter = 0; iter < MaxNumberOfUnitcastAttempts; iter++)
									{
										await client.SendAsync(packet.ToArray(), packet.Count).ConfigureAwait(false);
										if (iter + 1 < MaxNumberOfUnitcastAttempts)
											await Task.Delay(100).ConfigureAwait(false);
									}
								}
							}
							catch (SocketException ex)
							{
								//but can still fall back to broadcast
								Log.Warn(String.Format("{0} Socket Exception occurred.{1}{2}", nameof(WakeUpAsync), Environment.NewLine, ex));
							}

							// Broadcasting uses a new client and still runs when the unicast block
							// threw, because that exception was caught above.
							if (broadcastAlso)
							{
								//broadcast attempts
								try
								{
									using (UdpClient client = new UdpClient(localIpEndPoint))
									{
										client.EnableBroadcast = true;
										client.Connect(IPAddress.Broadcast, wolPort);

										for (Int32 iter = 0; iter < MaxNumberOfBroadcastAttempts; iter++)
										{
											await client.SendAsync(packet.ToArray(), packet.Count).ConfigureAwait(false);
											if (iter + 1 < MaxNumberOfBroadcastAttempts)
												await Task.Delay(100).ConfigureAwait(false);
										}
									}
								}
								catch (SocketException ex)
								{
									Log.Warn(String.Format("{0} Socket Exception occurred.{1}{2}", nameof(WakeUpAsync), Environment.NewLine, ex));
								}
							}
						}));
					}
				}
			}

			// Only SocketException is caught inside the tasks; any other exception faults its task
			// and is rethrown here after all tasks finish.
			await Task.WhenAll(tasks).ConfigureAwait(false);
		}
	}
}
