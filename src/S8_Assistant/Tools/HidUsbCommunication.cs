/*
 * The program's link to the S8 flight controller over USB HID. Each command travels as one frame:
 * the header 0xAA 0x55, the command, the payload length (two bytes, low first), the payload and a
 * checksum, the low byte of the sum of the command, length and payload bytes. A frame is spread
 * over as many HID reports as it needs (report id 0, then the frame bytes, the last report padded
 * with zeros) and put back together on receipt; bytes outside a frame and frames with a bad
 * checksum are dropped. Each whole, valid reply raises ComIsComplete on the port's reading thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using UsbLibrary;

namespace S8_Assistant.Tools
{
    public class HidUsbCommunication
    {
        public delegate void Event_ComComplete(byte cmd, byte[] databuf, int datalen);

        /// <summary>
        /// Raised once for each whole, valid reply frame.
        /// </summary>
        public event Event_ComComplete ComIsComplete;

        private const int S8VendorId = 0x0483;
        private const int S8ProductId = 0x5750;
        private const byte Header1 = 0xAA;
        private const byte Header2 = 0x55;
        // A longer length marks a false header.
        private const int MaxPayload = 1024;
        // A request unanswered for longer than this marks the link as failed.
        private const int ReplyTimeout_ms = 1000;

        public readonly UsbHidPort Port = new UsbHidPort(S8VendorId, S8ProductId);

        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private readonly List<byte> received = new List<byte>();
        private readonly ManualResetEvent replyEvent = new ManualResetEvent(false);
        private volatile int waitCmd = -1;
        // Clock time of the oldest unanswered request in ms, or -1.
        private long unansweredSince = -1;

        public HidUsbCommunication()
        {
            Port.OnDataRecieved += Port_OnDataRecieved;
        }

        /// <summary>
        /// Ties the link to the main window: the device is released when the window closes.
        /// </summary>
        public void Init(Window window)
        {
            window.Closed += delegate { Port.Close(); };
        }

        public bool Open()
        {
            return Port.Open();
        }

        /// <summary>
        /// True while no S8 is open, or once a request has gone unanswered for about a second.
        /// </summary>
        public bool IsLinkFail
        {
            get
            {
                long since = Interlocked.Read(ref unansweredSince);
                return !Port.IsOpen || (since >= 0 && Clock.ElapsedMilliseconds - since > ReplyTimeout_ms);
            }
        }

        /// <summary>
        /// Sends the first len bytes of data as one frame with cmd, opening the S8 first when the
        /// link is down; false when it can't be sent.
        /// </summary>
        public bool SenderPackToUsart(ref byte[] data, byte cmd, int len)
        {
            if (!Port.IsOpen && !Open())
                return false;
            Interlocked.CompareExchange(ref unansweredSince, Clock.ElapsedMilliseconds, -1);
            foreach (byte[] report in SplitIntoReports(PackFrame(cmd, data, len), Port.OutputReportLength))
            {
                if (!Port.Write(report))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sends as above, then waits up to timeout ms for a reply frame with waitcmd; true only if
        /// it came.
        /// </summary>
        public bool SenderPackToUsart(ref byte[] data, byte cmd, int len, byte waitcmd, int timeout)
        {
            replyEvent.Reset();
            waitCmd = waitcmd;
            bool replied = SenderPackToUsart(ref data, cmd, len) && replyEvent.WaitOne(timeout);
            waitCmd = -1;
            return replied;
        }

        private void Port_OnDataRecieved(object sender, DataRecievedEventArgs args)
        {
            // Byte 0 of a report is its id.
            for (int i = 1; i < args.data.Length; i++)
                received.Add(args.data[i]);
            byte cmd;
            byte[] payload;
            while (TakeFrame(received, out cmd, out payload))
            {
                Interlocked.Exchange(ref unansweredSince, -1);
                // The waiter is released first: the handlers may wait for the waiting thread.
                if (cmd == waitCmd)
                    replyEvent.Set();
                Event_ComComplete handler = ComIsComplete;
                if (handler != null)
                    handler(cmd, payload, payload.Length);
            }
        }

        public static byte[] PackFrame(byte cmd, byte[] data, int len)
        {
            byte[] frame = new byte[len + 6];
            frame[0] = Header1;
            frame[1] = Header2;
            frame[2] = cmd;
            frame[3] = (byte)len;
            frame[4] = (byte)(len >> 8);
            Array.Copy(data, 0, frame, 5, len);
            frame[len + 5] = Checksum(frame, 2, len + 3);
            return frame;
        }

        /// <summary>
        /// Cuts a frame into reports of reportLength bytes: report id 0, then the next frame bytes,
        /// the last report padded with zeros.
        /// </summary>
        public static List<byte[]> SplitIntoReports(byte[] frame, int reportLength)
        {
            List<byte[]> reports = new List<byte[]>();
            for (int i = 0; i < frame.Length; i += reportLength - 1)
            {
                byte[] report = new byte[reportLength];
                Array.Copy(frame, i, report, 1, Math.Min(reportLength - 1, frame.Length - i));
                reports.Add(report);
            }
            return reports;
        }

        /// <summary>
        /// Takes the first whole, valid frame out of the bytes received so far; false while none is
        /// complete. Bytes before a header and frames with a bad checksum are dropped.
        /// </summary>
        public static bool TakeFrame(List<byte> buffer, out byte cmd, out byte[] payload)
        {
            cmd = 0;
            payload = null;
            while (true)
            {
                int start = 0;
                while (start + 1 < buffer.Count && !(buffer[start] == Header1 && buffer[start + 1] == Header2))
                    start++;
                buffer.RemoveRange(0, start);
                if (buffer.Count < 5)
                    return false;
                int len = buffer[3] | buffer[4] << 8;
                if (len > MaxPayload)
                {
                    buffer.RemoveRange(0, 2);
                    continue;
                }
                if (buffer.Count < len + 6)
                    return false;
                byte[] frame = buffer.GetRange(0, len + 6).ToArray();
                if (Checksum(frame, 2, len + 3) != frame[len + 5])
                {
                    buffer.RemoveRange(0, 2);
                    continue;
                }
                buffer.RemoveRange(0, len + 6);
                cmd = frame[2];
                payload = new byte[len];
                Array.Copy(frame, 5, payload, 0, len);
                return true;
            }
        }

        private static byte Checksum(byte[] bytes, int offset, int count)
        {
            byte sum = 0;
            for (int i = offset; i < offset + count; i++)
                sum += bytes[i];
            return sum;
        }
    }
}
