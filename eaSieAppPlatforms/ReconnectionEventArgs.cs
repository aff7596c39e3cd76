using System;
using System.Threading;

namespace eaSieAppPlatforms
{

	/// <summary>
    /// LifeCycle-Event to start a reconnection to start of Application
    /// Either because MQTT-Connection Mode was toggled (broker connection 
    /// tunneled via Easie or not), or network
    /// connection broken off (and restored)
    /// Includes a CancellationToken issued by the EventSource
    /// </summary>
    public class ReconnectionEventArgs : EventArgs
	{
		private readonly CancellationToken m_Token;

		public CancellationToken Token { get { return this.m_Token; } }

		/// <summary>
		/// CancellationToken is a struct, so this is a copy, but it still observes cancellation of
		/// its source.
		/// </summary>
		public ReconnectionEventArgs(CancellationToken token)
		{
			this.m_Token = token;
		}
	}
}
