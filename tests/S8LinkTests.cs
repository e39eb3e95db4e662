using System;
using System.Collections.Generic;
using System.Threading;
using RendaRo;
using S8_Assistant;
using S8_Assistant.Stubs;
using S8_Assistant.Tools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace S8_Assistant.Tests
{
    /// <summary>
    /// Logic1 and SGlobalVariable.mUsbCommunication joined as the main window joins them, over
    /// the S8 stand-in.
    /// </summary>
    public class S8LinkTests : IDisposable
    {
        private readonly S8Simulator s8 = new S8Simulator();
        private readonly Logic1 logic = new Logic1();
        // Set once Logic1 has handled a reply.
        private readonly AutoResetEvent handled = new AutoResetEvent(false);

        public S8LinkTests()
        {
            Array.Clear(SGlobalVariable.SysEEPRom, 0, SGlobalVariable.SysEEPRom.Length);
            SGlobalVariable.mUsbCommunication = new HidUsbCommunication();
            SGlobalVariable.mUsbCommunication.Port.Open(s8, S8Simulator.ReportLength, S8Simulator.ReportLength);
            SGlobalVariable.mUsbCommunication.ComIsComplete += logic.Event_IsComComplete;
            SGlobalVariable.mUsbCommunication.ComIsComplete += delegate { handled.Set(); };
            SGlobalVariable.ReadParameterFromAircraft = new SGlobalVariable.WriteToAircraft(logic.TimeToReadParameter);
        }

        public void Dispose()
        {
            SGlobalVariable.mUsbCommunication.Port.Close();
        }

        private void Send(byte cmd, params byte[] data)
        {
            Assert.True(SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref data, cmd, data.Length));
            Assert.True(handled.WaitOne(2000), "no reply");
        }

        [Fact]
        public void FirstLinkReadsTheDescription()
        {
            Assert.True(SGlobalVariable.ReadParameterFromAircraft());
            Assert.True(handled.WaitOne(2000), "no reply");

            Assert.Equal(s8.IdNumber, SGlobalVariable.IdNumber);
            Assert.Equal(s8.HwNumber, SGlobalVariable.HwNumber);
            Assert.Equal(s8.SwNumber, SGlobalVariable.SwNumber);
            Assert.Equal(s8.FlightTime, SGlobalVariable.FlightTime);
            Assert.Equal(s8.Description, SGlobalVariable.FlightDesString);
            Assert.False(SGlobalVariable.mUsbCommunication.IsLinkFail);
        }

        [Fact]
        public void ParameterReadFillsTheTableAndCheckParameterSeesAnEdit()
        {
            // The table spans several reports each way.
            Send(SGlobalVariable.CI_SetSysPram1, SGlobalVariable.ToolsVersion);

            Assert.Equal(s8.Parameters, SGlobalVariable.SysEEPRom);
            Assert.Equal(0x01u, SGlobalVariable.EP_FType_FS);
            Assert.Equal(10, SGlobalVariable.EP_SafeAltitude);
            Assert.Equal(8, SGlobalVariable.EP_NavMaxSpeed);
            Assert.Equal(-10, SGlobalVariable.EP_GasBias);
            Assert.False(logic.CheckParameter());

            SGlobalVariable.EP_NavMaxSpeed = 10;
            Assert.True(logic.CheckParameter());
        }

        [Fact]
        public void RecordDataFillsRecordData()
        {
            Send(SGlobalVariable.CI_GetRecData);
            SGlobalVariable.tRecordData first = SGlobalVariable.RecordData;
            Send(SGlobalVariable.CI_GetRecData);
            SGlobalVariable.tRecordData second = SGlobalVariable.RecordData;

            Assert.Equal(17, second.RcInput.Length);
            Assert.NotEqual(first.fAttX, second.fAttX);
            Assert.Equal(1500 + second.RcInput[0], second.RcInput[10]);
            Assert.Equal(s8.SwitchInputs[2], second.RcInput[16]);
            Assert.InRange(second.BatteryVoltage, 100, 130);
            Assert.Equal(1, second.FlightMode & 1);
        }

        [Fact]
        public void FrameWithABadChecksumIsDropped()
        {
            byte[] bad = HidUsbCommunication.PackFrame(SGlobalVariable.CI_GetRecData, new byte[] { 1, 2, 3 }, 3);
            bad[bad.Length - 1]++;
            byte[] good = HidUsbCommunication.PackFrame(SGlobalVariable.CI_GetMacDesc, new byte[] { 4, 5 }, 2);
            List<byte> received = new List<byte> { 0, 0 };
            received.AddRange(bad);
            received.AddRange(good);

            byte cmd;
            byte[] payload;
            Assert.True(HidUsbCommunication.TakeFrame(received, out cmd, out payload));
            Assert.Equal(SGlobalVariable.CI_GetMacDesc, cmd);
            Assert.Equal(new byte[] { 4, 5 }, payload);
            Assert.False(HidUsbCommunication.TakeFrame(received, out cmd, out payload));
        }

        [Fact]
        public void WaitFormTellsWhetherTheReplyCame()
        {
            byte[] data = new byte[1];
            HidUsbCommunication link = SGlobalVariable.mUsbCommunication;
            Assert.True(link.SenderPackToUsart(ref data, SGlobalVariable.CI_GetMacDesc, 0, SGlobalVariable.CI_GetMacDesc, 1000));

            // The stand-in leaves an unknown command unanswered, and the link fails after a second.
            Assert.False(link.SenderPackToUsart(ref data, 0x7F, 0, 0x7F, 200));
            Thread.Sleep(1000);
            Assert.True(link.IsLinkFail);
        }

        [Fact]
        public void ReadParameterFailsWithNoS8Open()
        {
            SGlobalVariable.mUsbCommunication.Port.Close();

            Assert.False(logic.ReadParameter());
            Assert.True(SGlobalVariable.mUsbCommunication.IsLinkFail);
        }
    }
}
