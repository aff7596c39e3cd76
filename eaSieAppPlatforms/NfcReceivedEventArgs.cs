using System;

namespace eaSieAppPlatforms
{
	// For Future support of other platforms
	public class NfcReceivedEventArgs : EventArgs
	{	
		/// <summary>
		/// Tag content containing its encoded identifier (UID)
		/// </summary>
		public string TagMessage { get; private set; }

		/// <summary>
		/// Only this constructor sets TagMessage, and it stores it as given.
		/// </summary>
		public NfcReceivedEventArgs(string message) 
		{
			TagMessage = message;
		}
	}
}
