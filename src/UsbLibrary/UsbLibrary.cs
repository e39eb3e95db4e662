using Microsoft.Win32.SafeHandles;

namespace UsbLibrary
{
	public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);
	public delegate void DataSendEventHandler(object sender, DataSendEventArgs args);

	/// <summary>
	/// One input report as read from the device, its report id first.
	/// </summary>
	public class DataRecievedEventArgs : System.EventArgs
	{
		public readonly byte[] data;

		public DataRecievedEventArgs(byte[] data)
		{
			this.data = data;
		}
	}

	/// <summary>
	/// One output report as written to the device, its report id first.
	/// </summary>
	public class DataSendEventArgs : System.EventArgs
	{
		public readonly byte[] data;

		public DataSendEventArgs(byte[] data)
		{
			this.data = data;
		}
	}
}
