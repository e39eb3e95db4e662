using Microsoft.Win32.SafeHandles;

namespace UsbLibrary
{
	public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);
	public delegate void DataSendEventHandler(object sender, DataSendEventArgs args);
}
