/*
 * Firmware updater for STM32-based devices over a serial port, sending HexFile records one at a
 * time. InternalStart validates the file and opens the port. When Checks is on, it identifies the
 * device type from the device's replies, compares it with the file's type and backs up the
 * settings so ProcessResult can restore them. It then moves the device into programming mode at
 * 9600, raises the link to 115200, erases, sends every record and issues EXIT. The first step to
 * fail sets _Error and the remaining steps are skipped; ProcessResult always runs last.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using Obvavia.Update.Enums;
using Obvavia.Update.Files;
using Obvavia.Update.Restore;
using Obvavia.Update.Util;

#endregion

namespace Obvavia.Update.Update
{
    public class UpdateSTM32 : UpdateHardware
    {
        #region Constructor

        /// <summary>
        /// The base total from the file is kept unchanged, since SendCode counts one unit per
        /// record.
        /// </summary>
        public UpdateSTM32(SerialPort port, IUpdateFile file, double version)
            : base(port, file, version)
        {
        }

        #endregion

        #region Overrides

        protected override void InternalStart()
        {
            List<String> code = GetCode();
            if (code != null)
            {
                try
                {
                    OpenPort();
                    if (!Checks || CheckFileDeviceMatch())
                    {
                        if (Checks)
                            _Restore = Backup.BackupDevice(Port, _Type);
                        // Drains replies left over from the backup before the programming commands
                        // are sent.
                        ClearPort();
                        if (EnterProgrammingMode())
                        {
                            if (Erase())
                                SendCode(code);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception that escapes a step's own handling ends up here as STException
                    // with the exception text.
                    _Error = new UpdateError(ErrorCode.STException, e.ToString());
                }
            }
            ProcessResult();
        }
        protected override void InternalWaitUntilPowerCycled()
        {
            bool turnOn = false;
            // Waits for silence at 9600 and then at 38400, since the device may be talking at
            // either rate. It then polls both rates every half second until the device answers,
            // and the loop ends only through a break.
            Port.BaudRate = 9600;
            WaitForTurnOff();
            Port.BaudRate = 38400;
            WaitForTurnOff();
            while (!turnOn)
            {
                try
                {
                    if (PowerCheckSingle(9600))
                        break;
                    if (PowerCheckSingle(38400))
                        break;
                    System.Threading.Thread.Sleep(500);
                }
                catch { }
            }
        }
        /// <summary>
        /// Waits for silence at whatever rate the port currently has, then polls only at 38400
        /// every half second until the device answers.
        /// </summary>
        protected void InternalWaitUntilPowerCycled38400()
        {
            bool turnOn = false;

            WaitForTurnOff();

            while (!turnOn)
            {
                try
                {
                    if (PowerCheckSingle(38400))
                        break;
                    System.Threading.Thread.Sleep(500);
                }
                catch { }
            }
        }

        /// <summary>
        /// Keeps exchanging W8KE lines until a write or read throws; any exception, a read timeout
        /// included, counts as the device having gone silent.
        /// </summary>
        void WaitForTurnOff()
        {
            OpenPort();
            bool turnOff = false;

            while (!turnOff)
            {
                try
                {
                    Port.WriteLine("W8KE");
                    Port.ReadLine();
                }
                catch (System.TimeoutException)
                {
                    turnOff = true;
                    break;
                }
                catch
                {
                    turnOff = true;
                }
            }
        }
        /// <summary>
        /// Reopens the port at the given rate and sends only W8KE; a reply of E,1 or E counts as
        /// the device being back, and any exception means no answer.
        /// </summary>
        bool PowerCheckSingle(int baud)
        {
            try
            {
                if (Port.IsOpen)
                    Port.Close();
                Port.BaudRate = baud;

                OpenPort();
                Port.WriteLine("W8KE");
                String rsp = Port.ReadLine();
                if (rsp.Equals("E,1") || rsp.Equals("E"))
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Private Methods

        List<String> GetCode()
        {
            // Checks only that the file is a loaded HexFile; the device type is compared later, in
            // CheckFileDeviceMatch.
            if (!(_File is HexFile))
            {
                _Error = new UpdateError(ErrorCode.STNotHex);
                return null;
            }
            if (!File.Loaded)
            {
                _Error = new UpdateError(ErrorCode.STFileNotLoaded);
                return null;
            }

            return (_File as HexFile).GetCode();
        }

        bool CheckFileDeviceMatch()
        {
            try
            {
                //Check serial comms ok
                Port.WriteLine("W8KE");
                Port.NotEmptyReadLine();
                Port.WriteLine("OBVAVIA");
                String dtype = Port.NotEmptyReadLine();

                // TYPE is parsed with the en-US culture, and a non-numeric reply throws
                // FormatException, which the general handler reports as STException.
                Port.WriteLine("TYPE");
                String type = Port.NotEmptyReadLine();
                double typen = Convert.ToDouble(type, new CultureInfo("en-US"));
                Port.WriteLine("VER");
                String VER = Port.NotEmptyReadLine();

                #region Device Specific Checks

                // Each rule needs a given OBVAVIA reply and a type match, given either as the
                // exact string or as a numeric range; the first rule that matches decides. For
                // example, 50.25 gives TwoPhoton, 3.5 gives Motion2 and 51.00 gives Shutter. _Type
                // is set to the detected device even when the file does not match it.
                if (dtype.Equals("Y519"))
                    if (type.Equals("50.00") || (typen >= 50 && typen < 51))
                    {
                        _Type = DeviceType.TwoPhoton;
                        if (File.Type == DeviceType.TwoPhoton)
                            return true;
                        _Error = new UpdateError(ErrorCode.STNotPhoton);
                        return false;
                    }
                // A reply of Not Found or E with a type of exactly 31 is tested for the first
                // StAmp, and the STAMP query must then answer YES.
                if (dtype.Equals("Not Found") || dtype.Equals("E"))
                {
                    if (type.Equals("31"))
                    {
                        Port.WriteLine("STAMP");
                        if (Port.NotEmptyReadLine().Equals("YES"))
                        {
                            _Type = DeviceType.StAmp;
                            if (File.Type == DeviceType.StAmp)
                                return true;
                            _Error = new UpdateError(ErrorCode.STNotStAmp1);
                            return false;
                        }
                        else
                            return false;
                    }
                }
                // Matches the exact string 40 or a value from 41 to 44 inclusive.
                if (dtype.Equals("Y519"))
                    if (type.Equals("40") || (typen >= 41 && typen <= 44))
                    {
                        _Type = DeviceType.StAmpII;
                        if (File.Type == DeviceType.StAmpII)
                            return true;
                        _Error = new UpdateError(ErrorCode.STNotStAmp2);
                        return false;
                    }
                if (dtype.Equals("Y519"))
                    if (type.Equals("3.00") || (typen >= 3 && typen < 4))
                    {
                        _Type = DeviceType.Motion2;
                        if (File.Type == DeviceType.Motion2)
                            return true;
                        _Error = new UpdateError(ErrorCode.STNotMotion);
                        return false;
                    }
                if (dtype.Equals("Y519"))
                    if (type.Equals("4.00") || (typen >= 4 && typen < 5))
                    {
                        _Type = DeviceType.Heater2;
                        if (File.Type == DeviceType.Heater2)
                            return true;
                        _Error = new UpdateError(ErrorCode.STNotMotion);
                        return false;
                    }
                if (dtype.Equals("Y519"))
                    if (type.Equals("51.00") || (typen >= 51 && typen < 52))
                    {
                        _Type = DeviceType.Shutter;
                        if (File.Type == DeviceType.Shutter)
                            return true;
                        _Error = new UpdateError(ErrorCode.STNotMotion);
                        return false;
                    }
                #endregion

                // No rule matched, so the device is not recognised.
                _Error = new UpdateError(ErrorCode.STNotObvavia);
                return false;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.STConnection);
                return false;
            }
            catch (Exception e)
            {
                _Error = new UpdateError(ErrorCode.STException, e.ToString());
                return false;
            }
        }
        bool EnterProgrammingMode()
        {
            try
            {
                bool prog = false;
                double ver = 1;
                // From here on, lines end in a carriage return for every later write and read on
                // this port, including the record transfer.
                Port.NewLine = "\r";
                Port.ReadTimeout = 500;
                // Up to five attempts, each with about 2.4 seconds of pauses (1000 + 50 + 50 +
                // 1000 + 200 + 100 ms). PROG is sent twice at 38400, then the port is reopened at
                // 9600 and asked for VER.
                for (int t = 0; t < 5; t++)
                {
                    Thread.Sleep(1000);
                    Port.Close();
                    Port.BaudRate = 38400;
                    Port.Open();
                    Port.DiscardInBuffer();
                    Port.DiscardOutBuffer();
                    Port.WriteLine("PROG");
                    System.Threading.Thread.Sleep(50);
                    Port.WriteLine("PROG");
                    Thread.Sleep(50);
                    Port.Close();
                    Port.BaudRate = 9600;
                    Port.Open();
                    Thread.Sleep(1000);
                    try
                    {
                        Port.DiscardInBuffer();
                        Port.DiscardOutBuffer();
                    }
                    catch (Exception)
                    { }
                    try
                    {
                        Thread.Sleep(200);
                        Port.WriteLine("VER");
                        Thread.Sleep(100);
                        // A non-numeric first reply gets one fresh VER request; a second failure
                        // is traced and the next attempt starts.
                        try
                        {
                            ver = Convert.ToDouble(Port.NotEmptyReadLine(), new CultureInfo("en-US"));
                        }
                        catch (FormatException)
                        {
                            Port.DiscardInBuffer();
                            Port.DiscardOutBuffer();
                            Port.WriteLine("VER");
                            ver = Convert.ToDouble(Port.NotEmptyReadLine(), new CultureInfo("en-US"));
                        }

                        // Programming mode is recognised by VER reporting 0.1 for StAmp and
                        // StAmpII files and 0 for all others. Parsing the text 0.1 yields the same
                        // double as the literal 0.1, so the exact comparison holds.
                        if (File.Type == DeviceType.StAmp || File.Type == DeviceType.StAmpII)
                        {
                            if (ver == 0.1)
                            {
                                prog = true;
                                break;
                            }
                        }
                        else if (ver == 0)
                        {
                            prog = true;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors within one attempt are only traced, so five failed attempts end
                        // in STProgNotFound.
                        Trace.WriteLine(e);
                    }
                }
                if (prog)
                {
                    // After the switch to 115200, the VER reply must equal the value read at 9600,
                    // and a different value gives STProgBaudUp.
                    Port.WriteLine("BAUD 115200");
                    Thread.Sleep(200);
                    Port.Close();
                    Port.BaudRate = 115200;
                    Port.Open();
                    Port.WriteLine("VER");
                    if (ver == Convert.ToDouble(Port.NotEmptyReadLine(), new CultureInfo("en-US")))
                        return true;
                    else
                    {
                        _Error = new UpdateError(ErrorCode.STProgBaudUp);
                        return false;
                    }
                }
                else
                    _Error = new UpdateError(ErrorCode.STProgNotFound);
                return false;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.STConnection);
                return false;
            }
            catch (Exception e)
            {
                _Error = new UpdateError(ErrorCode.STException, e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Any read failure returns false and leaves responce unchanged.
        /// </summary>
        bool GetResponce(SerialPort port, ref String responce)
        {
            try
            {
                responce = port.ReadLine();
                return true;
            }
            catch
            {
                return false;
            }
        }
        bool Erase()
        {
            try
            {
                // There is no first acknowledgement here: ERASE is sent and one reply is awaited
                // for up to two minutes, polling with a 100 ms read timeout.
                String responce = "";

                Stopwatch sw = new Stopwatch();
                sw.Start();

                Port.ReadTimeout = 100;
                Port.WriteLine("ERASE");
                do
                {
                    if (GetResponce(Port, ref responce))
                        break;
                } while (sw.Elapsed.TotalMinutes < 2);
                sw.Stop();
                // 0 means erased, E1, E2, E3 and E5 map to their own codes, and any other reply is
                // kept in the error text.
                if (responce.Equals("0"))
                    return true;
                else if (responce.Equals("E1"))
                {
                    _Error = new UpdateError(ErrorCode.STEraseFailedBusy);
                    return false;
                }
                else if (responce.Equals("E2"))
                {
                    _Error = new UpdateError(ErrorCode.STEraseFailedPG);
                    return false;
                }
                else if (responce.Equals("E3"))
                {
                    _Error = new UpdateError(ErrorCode.STEraseFailedWRP);
                    return false;
                }
                else if (responce.Equals("E5"))
                {
                    _Error = new UpdateError(ErrorCode.STEraseFailedTimeout);
                    return false;
                }
                _Error = new UpdateError(ErrorCode.STEraseFailedOther, responce);
                return false;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.STConnectionProg);
                return false;
            }
            catch (Exception e)
            {
                _Error = new UpdateError(ErrorCode.STException, e.ToString());
                return false;
            }
        }

        #region Send Code

        bool SentCodeLine(String line)
        {
            // Each record is sent whole, leading colon included.
            Port.WriteLine(line);
            // Intel HEX end-of-file record, sent without waiting for a reply.
            if (line.Equals(":00000001FF"))
                return true;
            String rsp = Port.NotEmptyReadLine();
            if (rsp.Equals("0"))
                return true;
            // A reply other than 0 leads to one resend after a second. If that also fails, the
            // error is chosen from the first reply, so E2 followed by E1 gives STFlashFailedPG.
            System.Threading.Thread.Sleep(1000);
            Port.WriteLine(line);
            if (Port.NotEmptyReadLine().Equals("0"))
            {
                return true;
            }
            #region Error Handling

            if (rsp.Equals("E1"))
            {
                _Error = new UpdateError(ErrorCode.STFlashFailedBusy);
                return false;
            }
            else if (rsp.Equals("E2"))
            {
                _Error = new UpdateError(ErrorCode.STFlashFailedPG);
                return false;
            }
            else if (rsp.Equals("E3"))
            {
                _Error = new UpdateError(ErrorCode.STFlashFailedWRP);
                return false;
            }
            else if (rsp.Equals("E5"))
            {
                _Error = new UpdateError(ErrorCode.STFlashFailedTimeout);
                return false;
            }
            #endregion
            // Both the record and the first reply go into the error text.
            _Error = new UpdateError(ErrorCode.STFlashFailedOther, "Line:" + line + "Responce: " + rsp);
            return false;
        }
        bool SendCode(List<String> code)
        {
            try
            {
                Port.ReadTimeout = 1000;

                foreach (String line in code)
                {
                    bool sent;
                    // A read timeout inside SentCodeLine counts as a failed send rather than
                    // ending the transfer.
                    try { sent = SentCodeLine(line); }
                    catch (TimeoutException) { sent = false; }
                    if (!sent)
                    {
                        // After both buffers are drained the record is tried once more, so a
                        // record can be written up to four times. A timeout in this retry reaches
                        // the outer handler as STConnectionProg.
                        Port.DiscardInBuffer();
                        Port.DiscardOutBuffer();
                        if (!SentCodeLine(line))
                        {
                            // Major problem with programming. Give up.
                            //  - The PC software regularly gave timeouts / bad line responses which require a retry
                            //    so if it fails again, something is properly wrong.
                            return false;
                        }
                        // The retry succeeded, so the error left by the first try is discarded.
                        _Error = null;
                    }
                    // One progress unit per record.
                    LineCompleate();
                }
                #region Complete

                // After a three-second pause EXIT is sent at 115200, ignoring a write timeout. The
                // port is then reopened at 38400 and EXIT is sent again, and a reply there ends
                // the transfer normally.
                System.Threading.Thread.Sleep(3000);
                try
                {
                    Port.WriteLine("EXIT");
                }
                catch (System.TimeoutException)
                {
                }
                try
                {
                    Port.Close();
                    Port.BaudRate = 38400;
                    Port.Open();
                    Port.WriteLine("EXIT");
                    Port.ReadLine();
                }
                catch (System.TimeoutException)
                {
                    // No reply at 38400 asks the user for a power cycle and blocks until the
                    // device answers again; SendCode still returns true.
                    OnPowerCycleNeeded();
                }
                #endregion
                return true;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.STConnectionProg);
                return false;
            }
            catch (Exception e)
            {
                _Error = new UpdateError(ErrorCode.STException, e.ToString());
                return false;
            }
        }

        #endregion

        #endregion
    }
}
