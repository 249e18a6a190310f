/*
 * Firmware updater for a PPL device over a serial port, sending the records of a loaded HexFile to
 * the device one at a time. InternalStart validates the file and opens the port. It can confirm
 * that the device answers as a PPL, then switches it into programming mode, erases it and sends
 * every record, stopping at the first step that fails and sets _Error. Every path ends in the
 * inherited ProcessResult. Programming runs at 38400, and the port's original rate is kept so the
 * device can be told to return to it after the last record.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Obvavia.Update.Enums;
using Obvavia.Update.Files;
using Obvavia.Update.Restore;
using Obvavia.Update.Util;

#endregion

namespace Obvavia.Update.Update
{
    public class UpdatePPL : UpdateHardware
    {
        #region Properties

        /// <summary>
        /// Baud rate of the port when the updater was built, read by SentCodeLine after the
        /// end-of-file record.
        /// </summary>
        public int OriginalBaud { get; set; }

        public UpdatePPL(SerialPort port, IUpdateFile file, double version)
            : base(port, file, version)
        {
            OriginalBaud = port.BaudRate;
            // SendCode counts two units per record, so the total is doubled to let the last record
            // reach it; 300 records give a total of 600.
            SetTotal(_Total * 2);
        }

        #endregion

        #region Overrides

        protected override void InternalStart()
        {
            // A null result means GetCode has already set _Error, and ProcessResult still runs to
            // report it.
            List<String> code = GetCode();
            if (code != null)
            {
                try
                {
                    OpenPort();
                    // With Checks off the identity test is skipped and programming starts straight
                    // away.
                    if (!Checks || CheckFileDeviceMatch())
                    {
                        if (EnterProgrammingMode())
                        {
                            if (Erase())
                                SendCode(code);
                        }
                    }
                }
                catch (Exception e)
                {
                    _Error = new UpdateError(ErrorCode.PPLException, e.ToString());
                }
            }
            ProcessResult();
        }
        protected override void InternalWaitUntilPowerCycled()
        {
            bool turnOn = false;

            // Waits first for the device to stop answering, then polls at both supported rates
            // every half second until it answers again; the loop ends only through a break.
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
        /// Exchanges W8KE lines until a write or read throws, which a silent device causes once the
        /// port's read timeout runs out.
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
                catch
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Reopens the port at the given rate (OpenPort also drains it) and accepts the same four
        /// OBVAVIA replies that CheckFileDeviceMatch accepts; any exception counts as no answer.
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
                Port.ReadLine();
                Port.WriteLine("OBVAVIA");
                String rsp = Port.ReadLine();
                if (rsp.Equals("E") || rsp.Equals("E,3") || rsp.Equals("COMMAND NOT FOUND") || rsp.Equals("Y519"))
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
            // Three checks in order, each with its own error code: the file must be a HexFile,
            // must be loaded and must be built for a PPL.
            if (!(_File is HexFile))
            {
                _Error = new UpdateError(ErrorCode.PPLNotHex);
                return null;
            }
            if (!File.Loaded)
            {
                _Error = new UpdateError(ErrorCode.PPLFileNotLoaded);
                return null;
            }
            if (File.Type != DeviceType.PPL)
            {
                _Error = new UpdateError(ErrorCode.PPLFileNotPPL);
                return null;
            }
            return (_File as HexFile).GetCode();
        }

        bool CheckFileDeviceMatch()
        {
            try
            {
                Port.WriteLine("W8KE");
                Port.ReadLine();
                Port.WriteLine("OBVAVIA");
                String check = Port.ReadLine();

                //Check stamp is a Obvavia PPL
                if (check.Equals("E") || check.Equals("E,3") || check.Equals("COMMAND NOT FOUND") || check.Equals("Y519"))
                {
                    Port.WriteLine("PPLVER");
                    // Parsed with the en-US culture so a '.' decimal point works whatever the
                    // machine's culture is; a non-numeric reply reaches the FormatException
                    // handler and is reported as no PPL.
                    double version = Convert.ToDouble(Port.ReadLine(), new CultureInfo("en-US"));
                    // Only a positive version marks the device as a PPL; zero or less gives
                    // PPLNoPPL.
                    if (version > 0)
                    {
                        _Type = DeviceType.PPL;
                        return true;
                    }
                    else
                    {
                        _Error = new UpdateError(ErrorCode.PPLNoPPL);
                        return false;
                    }
                }
                else
                {
                    _Error = new UpdateError(ErrorCode.PPLNotObvavia);
                    return false;
                }
            }
            catch (FormatException)
            {
                // A TimeoutException here means nothing answered and maps to PPLConnection, while
                // any other exception keeps its text in the error.
                _Error = new UpdateError(ErrorCode.PPLNoPPL);
                return false;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.PPLConnection);
                return false;
            }
            catch (Exception e)
            {
                _Error = new UpdateError(ErrorCode.PPLException, e.ToString());
                return false;
            }
        }
        bool EnterProgrammingMode()
        {
            try
            {
                //Wake up the PPL - deals with MW slave mode
                Port.WriteLine("BAUD 38");
                // The port is reopened at 38400 to match the BAUD 38 request sent just before, and
                // the one-second pause gives the device time to switch.
                Port.Close();
                Port.BaudRate = 38400;
                Port.Open();
                Thread.Sleep(1000);

                // Up to five PPLPROG attempts. A reply of 0, E or PPLVER 10 accepts the mode; any
                // other reply or a timeout sends RS485 0, waits a second and uses up one attempt,
                // and five failures give PPLProgModeFailed.
                int tests = 5;
                while (tests > 0)
                {
                    try
                    {
                        Port.DiscardInBuffer();
                        Port.DiscardOutBuffer();

                        Port.WriteLine("PPLPROG");
                        String rsp = Port.ReadLine();
                        if (rsp.Equals("0"))
                            break;
                        else if (rsp.Equals("E") || rsp.Equals("PPLVER 10"))
                            break;
                        else
                        {
                            Port.WriteLine("RS485 0");
                            Port.ReadLine();
                            Thread.Sleep(1000);
                            Port.DiscardInBuffer();
                            Port.DiscardOutBuffer();

                            tests--;
                            if (tests == 0)
                            {
                                _Error = new UpdateError(ErrorCode.PPLProgModeFailed);
                                return false;
                            }
                        }
                    }
                    catch (TimeoutException)
                    {
                        // After a timeout no reply to RS485 0 is read, and only the input buffer
                        // is cleared.
                        Port.WriteLine("RS485 0");
                        Thread.Sleep(1000);
                        Port.DiscardInBuffer();

                        tests--;
                        if (tests == 0)
                        {
                            _Error = new UpdateError(ErrorCode.PPLProgModeFailed);
                            return false;
                        }
                    }
                }

                // In the second stage there are up to ten tries. Each waits two seconds, sends P
                // and allows three seconds for a reply containing PPLVER; errors within a try are
                // ignored, and running out of tries gives PPLProgModeFailed.
                for (int t = 0; t < 10; t++)
                {
                    try
                    {
                        Port.DiscardInBuffer();
                        Port.DiscardOutBuffer();
                        Thread.Sleep(2000);
                        Port.WriteLine("P");
                        Port.ReadTimeout = 3000;
                        if (Port.ReadLine().Contains("PPLVER"))
                            return true;
                        Thread.Sleep(1000);
                    }
                    catch
                    { }
                }
                _Error = new UpdateError(ErrorCode.PPLProgModeFailed);
                return false;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.PPLConnection);
                return false;
            }
            catch (Exception e)
            {
                _Error = new UpdateError(ErrorCode.PPLException, e.ToString());
                return false;
            }
        }
        bool Erase()
        {
            try
            {
                String responce = "";

                Stopwatch sw = new Stopwatch();
                sw.Start();

                // The erase starts after a one-second pause with an empty input buffer.
                Thread.Sleep(1000);

                Port.DiscardInBuffer();

                // The 100 ms timeout keeps each ReadLine in the polling loop short, so the
                // two-minute limit is checked often. A missing first acknowledgement times out
                // here and becomes PPLConnectionProg.
                Port.ReadTimeout = 100;
                Port.WriteLine("e");
                responce = Port.ReadLine();
                // The first reply must be 0, and any other reply is returned in the error text.
                if (!responce.Equals("0"))
                {
                    _Error = new UpdateError(ErrorCode.PPLEraseFailedOther, "e resp: " + responce);
                    return false;
                }
                // Waits up to two minutes for the final reply. If none comes, responce still holds
                // the earlier 0, so the result falls through to PPLEraseFailedOther with 0 as its
                // text.
                do
                {
                    if (GetResponce(Port, ref responce))
                        break;
                } while (sw.Elapsed.TotalMinutes < 2);
                sw.Stop();
                // D means erased, E1, E2, E3 and E5 map to their own codes, and any other reply is
                // kept in the error.
                if (responce.Equals("D"))
                    return true;
                else if (responce.Equals("E1"))
                {
                    _Error = new UpdateError(ErrorCode.PPLEraseFailedBusy);
                    return false;
                }
                else if (responce.Equals("E2"))
                {
                    _Error = new UpdateError(ErrorCode.PPLEraseFailedPG);
                    return false;
                }
                else if (responce.Equals("E3"))
                {
                    _Error = new UpdateError(ErrorCode.PPLEraseFailedWRP);
                    return false;
                }
                else if (responce.Equals("E5"))
                {
                    _Error = new UpdateError(ErrorCode.PPLEraseFailedTimeout);
                    return false;
                }
                _Error = new UpdateError(ErrorCode.PPLEraseFailedOther, responce);
                return false;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.PPLConnectionProg);
                return false;
            }
            catch (Exception e)
            {
                _Error = new UpdateError(ErrorCode.PPLException, e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Any read failure returns false and leaves responce unchanged, so the caller keeps its
        /// last value.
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

        #region Send Code

        bool SentCodeLine(String line)
        {
            // The record's leading character is replaced by p, so :10000000... is sent as
            // p10000000....
            Port.WriteLine("p" + line.Substring(1));
            // :00000001FF is the Intel HEX end-of-file record. No reply is read for it; the device
            // is sent RESET and RS485 0, plus BAUD 96 when the port started at 9600.
            if (line.Equals(":00000001FF"))
            {
                Port.WriteLine("RESET");
                Thread.Sleep(100);
                Port.WriteLine("RS485 0");
                if (OriginalBaud == 9600)
                {
                    Port.WriteLine("BAUD 96");
                }
                return true;
            }
            // A reply other than 0 triggers one resend after a second, and a second miss returns
            // false.
            if (Port.ReadLine().Equals("0"))
                return true;
            Thread.Sleep(1000);
            Port.WriteLine("p" + line.Substring(1));
            if (Port.ReadLine().Equals("0"))
                return true;
            return false;
        }
        bool SendCode(List<String> code)
        {
            try
            {
                // Each record gets a one-second read timeout, and a timeout ends the transfer with
                // PPLConnectionProg.
                Port.ReadTimeout = 1000;

                foreach (String line in code)
                {
                    if (!SentCodeLine(line))
                    {
                        // The failing record's text is kept in the error.
                        _Error = new UpdateError(ErrorCode.PPLFlashFailedOther, "Line: " + line);
                        return false;
                    }

                    // Two units per record, matching the doubled total set in the constructor.
                    LineCompleate(2);
                }
                return true;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.PPLConnectionProg);
                return false;
            }
            catch (Exception e)
            {
                _Error = new UpdateError(ErrorCode.PPLException, e.ToString());
                return false;
            }
        }

        #endregion

        #endregion
    }
}
