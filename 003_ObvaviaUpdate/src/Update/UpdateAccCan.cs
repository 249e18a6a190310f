/*
 * Flashes an Intel HEX image to a device over a serial port and then waits for the device to be
 * power cycled. InternalStart validates the file, opens the port, optionally checks the device's
 * replies, switches to 38400 baud to enter programming mode, erases, and streams each hex line,
 * waiting for an "A" reply. Each step stores failures in the shared _Error instead of throwing and
 * returns false, so the chain stops at the first failed step. OriginalBaud must be captured before
 * the baud is changed, because the final step uses it to decide whether to send "BAUD 96".
 */
using Obvavia.Update.Enums;
using Obvavia.Update.Files;
using Obvavia.Update.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace Obvavia.Update.Update
{
    public class UpdateAccCan : UpdateHardware
    {
        /// <summary>
        /// Captures the port's baud before EnterProgrammingMode switches it to 38400. The total is
        /// doubled because SendCode reports 2 units per line through LineCompleate(2u).
        /// </summary>
        public UpdateAccCan(SerialPort port, IUpdateFile file, double version) : base(port, file, version)
        {
            OriginalBaud = port.BaudRate;
            SetTotal(_Total * 2u);
        }

        /// <summary>
        /// SentCodeLine compares this only against 9600; any other value leaves the device at 38400
        /// after flashing.
        /// </summary>
        public int OriginalBaud { get; set; }

        /// <summary>
        /// The &amp;&amp; chain short-circuits, so a step that returns false skips every later step
        /// and keeps the error it set. With Checks false, the device match is skipped and
        /// programming mode is entered directly.
        /// </summary>
        protected override void InternalStart()
        {
            List<string> code = GetCode();
            if (code != null)
            {
                try
                {
                    OpenPort();
                    if ((!Checks || CheckFileDeviceMatch()) && EnterProgrammingMode())
                    {
                        if (Erase())
                            SendCode(code);
                    }
                }
                catch (Exception ex)
                {
                    _Error = new UpdateError(ErrorCode.AccCanException, ex.ToString());
                }
            }

            // Runs on every path, including a null code list and a caught exception, so the result
            // is always processed from whatever _Error holds.
            ProcessResult();
        }

        /// <summary>
        /// Returns null with _Error set when the file is not a HexFile, is not loaded, or has the
        /// wrong Type. The checks run in that order, so only the first failure is reported.
        /// </summary>
        private List<string> GetCode()
        {
            if (!(File is HexFile))
            {
                _Error = new UpdateError(ErrorCode.AccCanNotHex);
                return null;
            }

            if (!File.Loaded)
            {
                _Error = new UpdateError(ErrorCode.AccCanFileNotLoaded);
                return null;
            }

            if (File.Type != DeviceType.AccCan)
            {
                _Error = new UpdateError(ErrorCode.AccCanFileNotPPL);
                return null;
            }

            return (File as HexFile).GetCode();
        }

        /// <summary>
        /// The reply to the second command must equal one of four literals; anything else gives
        /// AccCanNotObvavia. "PPLVER" is then classified. A reply of three or more characters is a
        /// match. "2" parses to 2 &gt; 0 and gives a type mismatch. "0" gives AccCanNoPPL. "x" or
        /// an empty line throws FormatException, which also gives AccCanNoPPL. Parsing uses en-US
        /// so "." is the decimal separator.
        /// </summary>
        private bool CheckFileDeviceMatch()
        {
            try
            {
                Port.WriteLine("W8KE");
                // The reply is read only to consume it, so the next ReadLine sees the answer to
                // "OBVAVIA".
                Port.ReadLine();
                Port.WriteLine("OBVAVIA");
                string l = Port.ReadLine();
                if (l.Equals("E") || l.Equals("E,3") || l.Equals("COMMAND NOT FOUND") || l.Equals("Y519"))
                {
                    Port.WriteLine("PPLVER");
                    string ppl = Port.ReadLine();
                    if (ppl.Length >= 3)
                    {
                        _Type = DeviceType.AccCan;
                        return true;
                    }
                    else if (Convert.ToDouble(ppl, new System.Globalization.CultureInfo("en-US")) > 0)
                    {
                        _Error = new UpdateError(ErrorCode.AccCanTypeMismatch);
                        return false;
                    }
                    else
                    {
                        _Error = new UpdateError(ErrorCode.AccCanNoPPL);
                        return false;
                    }
                }
                else
                {
                    _Error = new UpdateError(ErrorCode.AccCanNotObvavia);
                    return false;
                }
            }
            catch (FormatException)
            {
                _Error = new UpdateError(ErrorCode.AccCanNoPPL);
                return false;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.AccCanConnection);
                return false;
            }
            catch (Exception ex)
            {
                _Error = new UpdateError(ErrorCode.AccCanException, ex.ToString());
                return false;
            }
        }

        private bool EnterProgrammingMode()
        {
            try
            {
                // The baud command is sent at the old rate, then the port is reopened at 38400 for
                // every later exchange.
                Port.WriteLine("BAUD 38");
                Port.Close();
                Port.BaudRate = 38400;
                Port.Open();
                System.Threading.Thread.Sleep(1000);

                // Up to five "PPLPROG" attempts. A non-"A" reply sends "RS485 0", reads one line,
                // and waits 5 s. A timeout sends "RS485 0" and waits 1 s. Either case uses up an
                // attempt, and the fifth failure returns AccCanProgModeFailed.
                int retryCount = 5;
                while (retryCount > 0)
                {
                    try
                    {
                        Port.DiscardInBuffer();
                        Port.DiscardOutBuffer();
                        Port.WriteLine("PPLPROG");

                        if (Port.ReadLine().Equals("A"))
                            break;
                        else
                        {
                            Port.WriteLine("RS485 0");
                            Port.ReadLine();
                            Thread.Sleep(5000);
                            Port.DiscardInBuffer();
                            Port.DiscardOutBuffer();
                            retryCount--;
                            if (retryCount == 0)
                            {
                                _Error = new UpdateError(ErrorCode.AccCanProgModeFailed);
                                return false;
                            }
                        }
                    }
                    catch (TimeoutException)
                    {
                        Port.WriteLine("RS485 0");
                        Thread.Sleep(1000);
                        Port.DiscardInBuffer();
                        retryCount--;
                        if (retryCount == 0)
                        {
                            _Error = new UpdateError(ErrorCode.AccCanProgModeFailed);
                            return false;
                        }
                    }
                }

                // Polls "LVER" up to ten times with a 3 s read timeout, which stays set after
                // return. Spaces become dots, so "1 2 3" parses as 1.2.3, while a single number
                // like "7" fails Version.TryParse. Exceptions are swallowed so the loop continues.
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        Port.DiscardInBuffer();
                        Port.DiscardOutBuffer();
                        Thread.Sleep(2000); // Wait for it to get up and running (stream data)
                        Port.WriteLine("LVER");
                        Port.ReadTimeout = 3000;
                        Version parsed;
                        if (Version.TryParse(Port.ReadLine().Replace(' ', '.'), out parsed))
                            return true;
                        Thread.Sleep(1000);
                    }
                    catch { }
                }

                _Error = new UpdateError(ErrorCode.AccCanProgModeFailed);
                return false;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.AccCanConnection);
                return false;
            }
            catch (Exception ex)
            {
                _Error = new UpdateError(ErrorCode.AccCanException, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Waits 1 s, clears stale input, and allows 5 s for the erase reply, restoring the
        /// previous timeout before inspecting it. "A" succeeds, two known error replies get their
        /// own codes, and any other text is kept as detail. A timeout here gives
        /// AccCanConnectionProg, not the AccCanConnection used before programming mode.
        /// </summary>
        private bool Erase()
        {
            try
            {
                string response = "";
                Stopwatch timer = new Stopwatch();
                timer.Start();

                System.Threading.Thread.Sleep(1000);
                Port.DiscardInBuffer();

                int oldTimeout = Port.ReadTimeout;
                Port.ReadTimeout = 5000;

                Port.WriteLine("ERASE");
                response = Port.ReadLine();

                Port.ReadTimeout = oldTimeout;

                if (response.Equals("A"))
                {
                    return true;
                }
                else if (response.Equals("E-BUSY"))
                {
                    _Error = new UpdateError(ErrorCode.AccCanEraseFailedBusy);
                    return false;
                }
                else if (response.Equals("E-TIMEOUT"))
                {
                    _Error = new UpdateError(ErrorCode.AccCanEraseFailedTimeout);
                    return false;
                }
                else
                {
                    _Error = new UpdateError(ErrorCode.AccCanEraseFailedOther, response);
                    return false;
                }
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.AccCanConnectionProg);
                return false;
            }
            catch (Exception ex)
            {
                _Error = new UpdateError(ErrorCode.AccCanException, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// A line that isn't acknowledged with "A" is resent once after 1 s. The end-of-file record
        /// returns true whatever the acknowledgement was, after sending the exit, reset and "RS485
        /// 0" commands and, when OriginalBaud was 9600, "BAUD 96".
        /// </summary>
        private bool SentCodeLine(string line)
        {
            Port.WriteLine(line);
            bool ret = Port.ReadLine().Equals("A");
            if (!ret)
            {
                System.Threading.Thread.Sleep(1000);
                Port.WriteLine(line);
                ret = Port.ReadLine().Equals("A");
            }

            if (line.Equals(":00000001FF")) // EOF - exit
            {
                Port.WriteLine("EXIT");
                Port.WriteLine("RESET");
                System.Threading.Thread.Sleep(100);
                Port.WriteLine("RS485 0");
                if (OriginalBaud == 9600)
                    Port.WriteLine("BAUD 96");
                return true;
            }

            return ret;
        }

        /// <summary>
        /// Sends lines in order with a 2 s read timeout and stops at the first line that fails both
        /// tries, putting that line's text in the error.
        /// </summary>
        private bool SendCode(List<string> code)
        {
            try
            {
                Port.ReadTimeout = 2000;

                foreach (string line in code)
                {
                    if (!SentCodeLine(line))
                    {
                        _Error = new UpdateError(ErrorCode.AccCanFlashFailedOther, "Line: " + line);
                        return false;
                    }
                    // Two units per line, so a full file fills the total that the constructor
                    // doubled.
                    LineCompleate(2u);
                }

                return true;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.AccCanConnectionProg);
                return false;
            }
            catch (Exception ex)
            {
                _Error = new UpdateError(ErrorCode.AccCanException, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Waits first for the device to stop answering, then alternates probes at 9600 and 38400
        /// every 500 ms. The loop ends only through a break when a probe succeeds.
        /// </summary>
        protected override void InternalWaitUntilPowerCycled()
        {
            bool powered = false;
            WaitForTurnOff();

            while (!powered)
            {
                try
                {
                    if (PowerCheckSingle(9600))
                        break;
                    else if (PowerCheckSingle(38400))
                        break;

                    System.Threading.Thread.Sleep(500);
                }
                catch { }
            }
        }

        /// <summary>
        /// Sends the command repeatedly until any exception, typically a read timeout once the
        /// device stops replying, ends the loop.
        /// </summary>
        private void WaitForTurnOff()
        {
            OpenPort();
            bool off = false;
            while (!off)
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
        /// The port is closed first when open so the new baud takes effect on reopening. It sends
        /// the same identity exchange as CheckFileDeviceMatch without the "PPLVER" query. Any
        /// exception counts as no reply, and on success the port stays open at this baud.
        /// </summary>
        private bool PowerCheckSingle(int baud)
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
                string l = Port.ReadLine();
                if (l.Equals("E") || l.Equals("E,3") || l.Equals("COMMAND NOT FOUND") || l.Equals("Y519"))
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch
            {
                return false;
            }
        }
    }
}
