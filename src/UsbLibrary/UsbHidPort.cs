/*
 * The HID port to one USB device: Open finds it by vendor and product id through HidSharp and
 * opens it, a background thread reads its input reports and raises OnDataRecieved for each, and
 * Write sends output reports and raises OnDataSend. All traffic goes through a Stream, so
 * Open(Stream, ...) takes HidSharp's HidStream or any other stream that plays the device.
 */
using System;
using System.IO;
using System.Threading;
using HidSharp;

namespace UsbLibrary
{
    public class UsbHidPort
    {
        private Stream stream;
        private readonly object writeLock = new object();

        public UsbHidPort(int vendorId, int productId)
        {
            VendorId = vendorId;
            ProductId = productId;
        }

        public int VendorId { get; private set; }
        public int ProductId { get; private set; }

        /// <summary>
        /// Report lengths in bytes, the report id byte included.
        /// </summary>
        public int InputReportLength { get; private set; }
        public int OutputReportLength { get; private set; }

        public bool IsOpen
        {
            get { return stream != null; }
        }

        public event DataRecievedEventHandler OnDataRecieved;
        public event DataSendEventHandler OnDataSend;

        /// <summary>
        /// Opens the first attached HID device with VendorId and ProductId; false when there is
        /// none or it can't be opened.
        /// </summary>
        public bool Open()
        {
            if (IsOpen)
                return true;
            try
            {
                HidDevice device = DeviceList.Local.GetHidDeviceOrNull(VendorId, ProductId);
                HidStream hidStream;
                if (device == null || !device.TryOpen(out hidStream))
                    return false;
                return Open(hidStream, device.GetMaxInputReportLength(), device.GetMaxOutputReportLength());
            }
            catch (Exception)
            {
                // The system offers no HID access.
                return false;
            }
        }

        public bool Open(Stream deviceStream, int inputReportLength, int outputReportLength)
        {
            Close();
            InputReportLength = inputReportLength;
            OutputReportLength = outputReportLength;
            stream = deviceStream;
            Thread reader = new Thread(ReadReports);
            reader.IsBackground = true;
            reader.Start(deviceStream);
            return true;
        }

        public void Close()
        {
            Stream old = Interlocked.Exchange(ref stream, null);
            if (old != null)
                old.Dispose();
        }

        /// <summary>
        /// Writes one output report of OutputReportLength bytes; false when the device is not open
        /// or refuses it.
        /// </summary>
        public bool Write(byte[] report)
        {
            lock (writeLock)
            {
                Stream current = stream;
                if (current == null)
                    return false;
                try
                {
                    current.Write(report, 0, report.Length);
                }
                catch (Exception e) when (e is IOException || e is TimeoutException || e is ObjectDisposedException)
                {
                    return false;
                }
            }
            DataSendEventHandler handler = OnDataSend;
            if (handler != null)
                handler(this, new DataSendEventArgs(report));
            return true;
        }

        private void ReadReports(object state)
        {
            Stream source = (Stream)state;
            byte[] buffer = new byte[InputReportLength];
            while (true)
            {
                int count;
                try
                {
                    count = source.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    break;
                }
                if (count <= 0)
                    break;
                byte[] report = new byte[count];
                Array.Copy(buffer, report, count);
                DataRecievedEventHandler handler = OnDataRecieved;
                if (handler != null)
                    handler(this, new DataRecievedEventArgs(report));
            }
            // The device was unplugged or closed.
            if (Interlocked.CompareExchange(ref stream, null, source) == source)
                source.Dispose();
        }
    }
}
