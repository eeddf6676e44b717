using System;
using System.Net.Sockets;

namespace ElraNo.net.obteren.arrow.utils
{
	/// <summary>
	/// Questions about the machine and its network.
	/// </summary>
	public static class NativeMethods
	{
		/// <summary>
		/// True if a connection to the site's host and port opens within the timeout. It says nothing
		/// of the site itself answering; a host that cannot be resolved gives false.
		/// </summary>
		public static bool CanLikelyAccessWebSite(Uri site, int timeoutMilliseconds)
		{
			try
			{
				using (var client = new TcpClient())
				{
					var connect = client.ConnectAsync(site.Host, site.Port);
					return connect.Wait(timeoutMilliseconds) && client.Connected;
				}
			}
			catch (AggregateException)
			{
				return false;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public static bool Is64BitOperatingSystem()
		{
			return Environment.Is64BitOperatingSystem;
		}
	}
}
