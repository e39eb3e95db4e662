/*
 * Drives a polling conversation with a flight controller over the USB link and keeps the shared
 * parameter table `SGlobalVariable.SysEEPRom` in step with the device. `Init` starts two timers
 * whose events let a subscriber poll; each poll (`TimeToReadParameter`) sends a request chosen by
 * three state flags, and device replies arrive in `Event_IsComComplete`. That method decodes the
 * reply, advances the state, raises UI update events and saves parameter snapshots to files. When
 * UI edits stay different from the device for more than four replies in a row, the local table is
 * written back to the device.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Threading;
using System.Windows;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using RendaRo;

namespace S8_Assistant
{
    /// <summary>
    /// The state flags move in this order: a link failure resets them, a description reply clears
    /// `IsFirstLink`, and the first parameter reply clears `ParameterIsFirstRead`.
    /// </summary>
    class Logic1
    {
        /// <summary>
        /// `TimeCom1` ticks every 500 ms and raises `TimeCall`. `TimeCom2` ticks every 50 ms and
        /// raises `TimeCall_20HZ`.
        /// </summary>
        DispatcherTimer TimeCom1, TimeCom2;

        public delegate void TimeCallEventHandler(object sender);
        public event TimeCallEventHandler TimeCall;
        public event TimeCallEventHandler TimeCall_20HZ;
        
        /// <summary>
        /// 以下是主界面更新飞控的参数
        /// </summary>
        public event TimeCallEventHandler UpdateParamterToUI, UpdateParamterFromUI;
        public event TimeCallEventHandler ReadyToSaveParameter;

        /// <summary>
        /// Holds the parameter words from the latest `CI_SetSysPram1` reply. `CheckParameter` reads
        /// it, so it must be filled before that call.
        /// </summary>
        int[] CurrentComParameter;  //当前芯片里的参数
        /// <summary>
        /// Holds the local values seen at the previous mismatch. A change in them restarts the
        /// mismatch counter.
        /// </summary>
        int[] ModflyParameterCopy;      //已经更改了的参数

        private bool ParameterIsModfly = false;
        private bool ParameterIsFirstRead = true;
        private bool IsFirstLink = true;
        /// <summary>
        /// Starts true, so the first reply that matches the device still refreshes the UI and
        /// raises `ReadyToSaveParameter(null)`.
        /// </summary>
        public bool Parameterhasmodfly = true;
        /// <summary>
        /// Counts consecutive replies that differ from the local table while the local values stay
        /// unchanged.
        /// </summary>
        int ModflyOverCnt;
        /// <summary>
        /// Becomes true only after a `CI_SetSysPram2` reply was saved to file. From then on, polls
        /// request `CI_SetSysPram1` instead.
        /// </summary>
        private bool SystemParameterIsRead = false;

      

        /// <summary>
        /// 将字节转化为结构体
        /// </summary>
        public static object BytesToStruts(byte[] bytes, Type type)
        {
            // Returns null when the buffer is too short for the struct. Bytes beyond the struct
            // size are ignored.
            int size = Marshal.SizeOf(type);
            if (size > bytes.Length)
            {
                return null;
            }
            //Allocate memory for the pointer
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            Marshal.Copy(bytes, 0, structPtr, size);
            object obj = Marshal.PtrToStructure(structPtr, type);

            //Free the space taken up by the pointer
            Marshal.FreeHGlobal(structPtr);
            return obj;
        }

        /// <summary>
        /// Requests the system parameters with a zero payload byte. It returns false if the link
        /// was flagged as failed after sending.
        /// </summary>
        public bool ReadParameter()
        {
            byte[] data = { SGlobalVariable.ToolsVersion };
            data[0] = 0;

            SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref data, SGlobalVariable.CI_SetSysPram2, 1);

            if (SGlobalVariable.mUsbCommunication.IsLinkFail) return false;
            return true;
        }

        /// <summary>
        /// Picks the request for this poll. On a new link it asks for the device description. Until
        /// system parameters are saved it asks for `CI_SetSysPram2`. After that it asks for
        /// `CI_SetSysPram1` with the tool version.
        /// </summary>
        public bool TimeToReadParameter()
        {
            if (IsFirstLink)
            {
                byte[] data = new byte[1];
                SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref data, SGlobalVariable.CI_GetMacDesc, 0);
                return true;
            }
            byte[] data_;
            if (SystemParameterIsRead) /* 系统参数已经读到 */
            {
                data_ = new byte[] { SGlobalVariable.ToolsVersion };
                SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref data_, SGlobalVariable.CI_SetSysPram1, 1);
            }
            else
            {
                data_ = new byte[] { SGlobalVariable.ToolsVersion };
                data_[0] = 0;
                SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref data_, SGlobalVariable.CI_SetSysPram2, 1);
            }
            
            return true;
        }

        public void Init()
        {
            //初始化按钮状态的定时器
            TimeCom1 = new DispatcherTimer();
            TimeCom1.Interval = new TimeSpan(0, 0, 0, 0, 500);
            // Enabling starts the timers at once. Ticks run on the dispatcher of the thread that
            // called `Init`.
            TimeCom1.IsEnabled = true;
            TimeCom1.Tick += new EventHandler(timer_Tick_Com);

            //飞控数据定时包
            TimeCom2 = new DispatcherTimer();
            TimeCom2.Interval = new TimeSpan(0, 0, 0, 0, 50);
            TimeCom2.IsEnabled = true;
            TimeCom2.Tick += new EventHandler(timer_Tick_20HZ);
        }

        private void timer_Tick_20HZ(object sender, EventArgs e)
        {
            TimeCall_20HZ(this);

        }

        private void timer_Tick_Com(object sender, EventArgs e)
        {
            // A failed link resets all three flags, so the next polls restart from the description
            // request.
            if (SGlobalVariable.mUsbCommunication.IsLinkFail)
            {
                IsFirstLink = true;
                ParameterIsFirstRead = true;
                SystemParameterIsRead = false;
            }
            TimeCall(this);  // 发给MainWindow计时
        }


        private bool SaveParToFile(string fpatch)
        {
            try
            {
                string savepath = fpatch;

                // Writes the raw bytes of the parameter table, four per entry. A failure shows the
                // exception text and returns false.
                byte[] datarray = new byte[SGlobalVariable.SysEEPRom.Length * 4];   //一个参数由4个字节表示
                Buffer.BlockCopy(SGlobalVariable.SysEEPRom, 0, datarray, 0, datarray.Length);     //把数组的数据"拷贝到"名为datarray的字节数组里
                File.WriteAllBytes(savepath, datarray);                   //写入文件，若找不到会自动创建
            }
            catch (Exception s)
            {
                System.Windows.MessageBox.Show(s.ToString());
                return false;
            }
            return true;
        }


        /// <summary>
        /// Refuses to write until the device values have been read once. Otherwise defaults could
        /// overwrite the device.
        /// </summary>
        public bool WriteParameterToAircraft()
        {
            if (ParameterIsFirstRead)
            {
                System.Windows.MessageBox.Show(Application.Current.Resources.MergedDictionaries[0]["LS_WaitRead"].ToString());
                return false;
            }

            byte[] data = new byte[SGlobalVariable.SysEEPRom.Length * 4 + 1];
            // The header byte carries the tool version with bit 7 set. For example, version 3
            // gives 0x83.
            data[0] = (byte)(SGlobalVariable.ToolsVersion | (1 << 7));

            for (int i = 0; i < SGlobalVariable.SysEEPRom.Length; i++)
            {
                // Each entry `i` occupies bytes `4i+1` to `4i+4`, in `BitConverter` byte order.
                Array.Copy(BitConverter.GetBytes(SGlobalVariable.SysEEPRom[i]), 0, data, i * 4 + 1, 4);     //固定参数一个参数占据4个字节，把字节复制到data里
            }
           return SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref data, SGlobalVariable.CI_SetSysPram1, data.Length,
                SGlobalVariable.CI_SetSysPram1, 1000);

        }


        /*检查参数变化，用于修正因参数读取错误导致的主界面刷新错误*/
        public bool CheckParameter()
        {
            // A fresh copy is all zeros, so the first mismatch restarts the counter unless the
            // local table is itself all zeros.
            if (ModflyParameterCopy == null)
                ModflyParameterCopy = new int[SGlobalVariable.SysEEPRom.Length];

            int k;
            bool IsHasModfly = false;
            // Only the words the device returned are compared. `ParameterWordCount` caps that
            // count at the table length.
            for (k = 0; k < CurrentComParameter.Length; k++)
            {
                if (CurrentComParameter[k] != SGlobalVariable.SysEEPRom[k])
                    IsHasModfly = true;
            }

            if (IsHasModfly)
            {

                for (k = 0; k < CurrentComParameter.Length; k++)
                {
                    if (ModflyParameterCopy[k] != SGlobalVariable.SysEEPRom[k])
                        ModflyOverCnt = 0;
                }
                Array.Copy(SGlobalVariable.SysEEPRom, ModflyParameterCopy, ModflyParameterCopy.Length);
                ParameterIsModfly = true;
                // Example: the user edits a value, and the device keeps returning the old one. The
                // counts go 1, 2, 3, 4, 5, and at 5 the write-back fires.
                ModflyOverCnt++;
            }
            else
            {
                ParameterIsModfly = false;
                ModflyOverCnt = 0;
            }
            return ParameterIsModfly;
        }



        //收到飞机回复：命令成功
        public void Event_IsComComplete(byte cmd, byte[] databuf, int datalen)
        {
            if (cmd == SGlobalVariable.CI_SetSysPram1)
            {
                CurrentComParameter = new int[ParameterWordCount(databuf, datalen)];
                int k;
                for (k = 0; k < CurrentComParameter.Length; k++)
                    CurrentComParameter[k] = BitConverter.ToInt32(databuf, k * 4);



                // The first reply after a link or description reply is taken as the truth. It is
                // copied to the local table and saved as `<IdNumber>up.par`. The flag is cleared
                // only when a UI handler is attached.
                if (ParameterIsFirstRead)
                {
                    for (k = 0; k < CurrentComParameter.Length; k++)
                        SGlobalVariable.SysEEPRom[k] = CurrentComParameter[k];

                    if (UpdateParamterToUI != null)
                    {
                        UpdateParamterToUI(this);
                        ParameterIsFirstRead = false;

                        string savepath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\" +
               SGlobalVariable.IdNumber + "up.par";            //定义系统参数的保存文件
                        SaveParToFile(savepath);
                    }
                    return;
                }

                // Lets the UI push its current edits into the local table before the comparison.
                if (UpdateParamterFromUI != null)
                    UpdateParamterFromUI(this);

                if (CheckParameter())   //修改的参数和飞机返回的参数不一样
                {
                    Parameterhasmodfly = true;

                    if (ReadyToSaveParameter != null)
                        ReadyToSaveParameter(this);
                    /*修正连续五包参数*/
                    if (ModflyOverCnt > 4)
                    {
                        // Resets the counter so that a retry needs another five mismatching
                        // replies.
                        WriteParameterToAircraft();
                        ModflyOverCnt = 0;
                    }
                    return;
                }
                else if (Parameterhasmodfly)    //参数一致了
                {
                    Parameterhasmodfly = false;

                    if (UpdateParamterToUI != null)
                        UpdateParamterToUI(this);

                    // A null sender tells subscribers that the device and local values agree
                    // again.
                    ReadyToSaveParameter(null);
                    return;
                }
                return;
            }
            if (cmd == SGlobalVariable.CI_GetRecData)
            {
                // The target type comes from the current `RecordData` value. A short buffer leaves
                // the old record in place.
                object record = BytesToStruts(databuf, SGlobalVariable.RecordData.GetType());
                if (record != null) SGlobalVariable.RecordData = (SGlobalVariable.tRecordData)record;
                return;
            }

            if (cmd == SGlobalVariable.CI_GetMacDesc)
            {
                // The layout is: byte 0 hardware, byte 1 manufacturer, bytes 2–3 software number,
                // 4–7 id, 8–11 flight time, then a text description.
                if (databuf == null || databuf.Length < 12)
                    return;
                SGlobalVariable.HwNumber = databuf[0];
                SGlobalVariable.Manufacturer = databuf[1];
                SGlobalVariable.SwNumber = (uint)BitConverter.ToInt16(databuf, 2);
                SGlobalVariable.IdNumber = BitConverter.ToUInt32(databuf, 4);
                SGlobalVariable.FlightTime = BitConverter.ToUInt32(databuf, 8);

                // For example, a 40-byte buffer with `datalen` 40 gives 28 description bytes. The
                // text is then cut at the first NUL.
                int desLen = Math.Max(0, Math.Min(datalen, databuf.Length - 12));
                SGlobalVariable.FlightDesString = Encoding.Default.GetString(databuf, 12, desLen);
                int nullIndex = SGlobalVariable.FlightDesString.IndexOf('\0');
                if (nullIndex >= 0)
                    SGlobalVariable.FlightDesString = SGlobalVariable.FlightDesString.Remove(nullIndex); //去掉 null 后的字符串

                IsFirstLink = false;
                // Forces the next `CI_SetSysPram1` reply to be loaded as a fresh read for this
                // device.
                ParameterIsFirstRead = true;
                return;
            }

            if (cmd == SGlobalVariable.CI_SetSysPram2)
            {
                int count = ParameterWordCount(databuf, datalen);
                for (int k = 0; k < count; k++)
                    SGlobalVariable.SysEEPRom[k] = BitConverter.ToInt32(databuf, k * 4);
                string savepath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\" +
                  SGlobalVariable.IdNumber + "sp.par";            //定义系统参数的保存文件
                // The save result becomes the flag, so a failed save keeps polls requesting
                // `CI_SetSysPram2`.
                SystemParameterIsRead=SaveParToFile(savepath);
                return;
            }
    
        }

        private static int ParameterWordCount(byte[] databuf, int datalen)
        {
            if (databuf == null || datalen <= 0)
                return 0;
            // Counts whole 4-byte words only. For example, `datalen` 10 gives 2 words. A null
            // buffer or a non-positive length gives 0.
            int words = Math.Min(datalen, databuf.Length) / 4;
            return Math.Min(words, SGlobalVariable.SysEEPRom.Length);
        }




    }
}
