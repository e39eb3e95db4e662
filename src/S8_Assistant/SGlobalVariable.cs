using System.Runtime.InteropServices;
using S8_Assistant.Tools;

namespace RendaRo
{
    /// <summary>
    /// Device state shared by Logic1, the main window and the pages: the S8's command codes, its
    /// parameter table and the EP_* parameters in it, its description and its last record data.
    /// </summary>
    public static class SGlobalVariable
    {
        // Command codes of the S8's frames.
        public const byte CI_GetMacDesc = 0x01;
        public const byte CI_SetSysPram1 = 0x10;
        public const byte CI_SetSysPram2 = 0x11;
        public const byte CI_GetRecData = 0x20;

        /// <summary>
        /// Sent as the first byte of a parameter request; Logic1 sets bit 7 of it to mark a write.
        /// </summary>
        public const byte ToolsVersion = 0x01;

        /// <summary>
        /// The flight controller's parameter table, one word a parameter.
        /// </summary>
        public static int[] SysEEPRom = new int[32];

        /// <summary>
        /// Frame type in the high nibble, failsafe (1 go home, 0 hover) in the low one.
        /// </summary>
        public static uint EP_FType_FS { get { return (uint)SysEEPRom[0]; } set { SysEEPRom[0] = (int)value; } }
        public static int EP_ARPidX_P { get { return SysEEPRom[1]; } set { SysEEPRom[1] = value; } }
        public static int EP_ARPidX_D { get { return SysEEPRom[2]; } set { SysEEPRom[2] = value; } }
        public static int EP_ARPidY_P { get { return SysEEPRom[3]; } set { SysEEPRom[3] = value; } }
        public static int EP_ARPidY_D { get { return SysEEPRom[4]; } set { SysEEPRom[4] = value; } }
        public static int EP_ARPidZ_P { get { return SysEEPRom[5]; } set { SysEEPRom[5] = value; } }
        public static int EP_BalancePid_P { get { return SysEEPRom[6]; } set { SysEEPRom[6] = value; } }
        public static uint EP_ASPid_P { get { return (uint)SysEEPRom[7]; } set { SysEEPRom[7] = (int)value; } }
        public static byte EP_GpsCtrP { get { return (byte)SysEEPRom[8]; } set { SysEEPRom[8] = value; } }
        public static byte EP_AlarmVol { get { return (byte)SysEEPRom[9]; } set { SysEEPRom[9] = value; } }
        public static byte EP_LandingVol { get { return (byte)SysEEPRom[10]; } set { SysEEPRom[10] = value; } }
        public static byte EP_SafeAltitude { get { return (byte)SysEEPRom[11]; } set { SysEEPRom[11] = value; } }
        public static byte EP_RadiusLimit { get { return (byte)SysEEPRom[12]; } set { SysEEPRom[12] = value; } }
        public static byte EP_AltitudeLimit { get { return (byte)SysEEPRom[13]; } set { SysEEPRom[13] = value; } }
        public static byte EP_NavMaxSpeed { get { return (byte)SysEEPRom[14]; } set { SysEEPRom[14] = value; } }
        public static byte EP_AOC_CIR { get { return (byte)SysEEPRom[15]; } set { SysEEPRom[15] = value; } }
        public static byte EP_Stick_Scale { get { return (byte)SysEEPRom[16]; } set { SysEEPRom[16] = value; } }
        public static sbyte EP_GasBias { get { return (sbyte)SysEEPRom[17]; } set { SysEEPRom[17] = value; } }

        /// <summary>
        /// Index of the first of the 8 words that hold the 32 motor-mix factors, four to a word.
        /// </summary>
        public const int EP_MotorMix = 18;

        // The device description from the CI_GetMacDesc reply.
        public static byte HwNumber;
        public static byte Manufacturer;
        public static uint SwNumber;
        public static uint IdNumber;
        public static uint FlightTime;
        public static string FlightDesString = "";

        /// <summary>
        /// The CI_GetRecData reply.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tRecordData
        {
            // Attitude in degrees.
            public float fAttX;
            public float fAttY;
            public float fAttZ;
            // [0] to [3] the sticks, [10] to [16] the channels.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public short[] RcInput;
            // Tenths of a volt.
            public ushort BatteryVoltage;
            // 1 ATT, 2 ALT, 4 GPS, 8 RTH, 0x20 AOC.
            public byte FlightMode;
        }

        public static tRecordData RecordData;

        public delegate bool WriteToAircraft();

        /// <summary>
        /// Starts the next parameter read; the main window points it at Logic1.TimeToReadParameter.
        /// </summary>
        public static WriteToAircraft ReadParameterFromAircraft;

        public static HidUsbCommunication mUsbCommunication = new HidUsbCommunication();
    }
}
