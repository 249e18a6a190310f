/*
 * Programs an H8 card with the code of an A20File, one step after another, and any step that fails
 * sets _Error and stops the chain. InternalStart loads the code and opens the port. When Checks is
 * on, it confirms that the card matches the file and backs it up. It then clears the port,
 * switches the card into boot mode at 9600 baud, sends the control program byte by byte with
 * echoes, and then sends the code in acknowledged blocks. ProcessResult reports the outcome on
 * every path. If the card stays silent after writing, a power cycle is requested, and
 * InternalWaitUntilPowerCycled then blocks until the card goes silent and answers again.
 */
#region Using Directives

using System;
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
    /// <summary>
    /// Programs a card of the H8 family (Motion, Heater, Perfusion and the force-program types) from an <see cref="A20File"/>.
    /// "PROG" puts the card in its boot mode, which is synchronised at 9600 baud (0x00 until it answers 0x00, then 0x55,
    /// answered 0xAA). The control program, the first <see cref="A20File.CONPROGSIZE"/> bytes of the code, is sent first,
    /// its size and each byte echoed, and answers 0xAA once the flash is erased; it then takes the code in blocks of
    /// <see cref="BLOCKSIZE"/> bytes, each answered 0xAA, and a last 0xAA when it is written.
    /// </summary>
    public class UpdateH8 : UpdateHardware
    {
        #region Variables

        /// <summary>
        /// Each write of a block expects exactly one ACK, and the progress count moves on by the
        /// same 128.
        /// </summary>
        private const int BLOCKSIZE = 128;
        private const byte SYNC = 0x00;
        private const byte BOOT = 0x55;
        private const byte ACK = 0xAA;

        #endregion

        #region Constructor

        public UpdateH8(SerialPort port, A20File file, double version)
            : base(port, file, version)
        {
        }

        #endregion

        #region Overrides

        protected override void InternalStart()
        {
            // This is null when the file is not a loaded A20File; _Error is set by then, and
            // ProcessResult still runs below to report it.
            byte[] code = GetCode();
            if (code != null)
            {
                try
                {
                    OpenPort();
                    // With Checks off, the identity check, the backup and the "PROG" command are
                    // all skipped, so the sync that follows succeeds only with a card already in
                    // its boot mode.
                    if (!Checks || CheckFileDeviceMatch())
                    {
                        // The backup comes after CheckFileDeviceMatch, which sets the _Type passed
                        // to it.
                        if (Checks)
                            _Restore = Backup.BackupDevice(Port, _Type);
                        ClearPort();
                        if (EnterProgrammingMode())
                        {
                            // The code is sent only after the control program has echoed correctly
                            // and acknowledged that the flash is erased.
                            if (SendControlProgram(code))
                                SendCode(code);
                        }
                    }
                }
                catch (Exception e)
                {
                    _Error = new UpdateError(ErrorCode.H8Exception, e.ToString());
                }
            }
            // ProcessResult runs on every path, including after an exception caught above or a
            // failed step.
            ProcessResult();
        }
        protected override void InternalWaitUntilPowerCycled()
        {
            // The two loops have no time limit: the first polls every 100 ms until the card stops
            // answering, and the second polls every 500 ms until it answers again.
            Port.BaudRate = 9600;
            while (Answers())
                Thread.Sleep(100);
            while (!Answers())
                Thread.Sleep(500);
        }

        /// <summary>
        /// Whether the card answers "W8KE"; the port is opened again each time, the card may have gone with its power.
        /// </summary>
        bool Answers()
        {
            try
            {
                if (Port.IsOpen)
                    Port.Close();
                Port.Open();
                Port.WriteLine("W8KE");
                Port.ReadLine();
                return true;
            }
            catch
            {
                // Any failure, a read timeout included, counts as no answer; any line read back
                // counts as an answer.
                return false;
            }
        }

        #endregion

        #region Private Methods

        byte[] GetCode()
        {
            if (!(_File is A20File))
            {
                _Error = new UpdateError(ErrorCode.H8NotA20);
                return null;
            }
            if (!File.Loaded)
            {
                _Error = new UpdateError(ErrorCode.H8FileNotLoaded);
                return null;
            }

            return (_File as A20File).GetCode();
        }

        bool CheckFileDeviceMatch()
        {
            try
            {
                Port.WriteLine("W8KE");
                Port.NotEmptyReadLine();
                Port.WriteLine("OBVAVIA");
                String dtype = Port.NotEmptyReadLine();
                // The reply to the first "W8KE" is read and discarded. The reply to "OBVAVIA" must
                // be one of these three strings, or the card is reported as not being one of these
                // cards.
                if (!dtype.Equals("E,3") && !dtype.Equals("COMMAND NOT FOUND") && !dtype.Equals("Y519"))
                {
                    _Error = new UpdateError(ErrorCode.H8NotObvavia);
                    return false;
                }

                Port.WriteLine("TYPE");
                // The TYPE answer is parsed in en-US format, so 1.03 gives Motion and 12 gives
                // Heater. A number outside the three ranges below ends as H8NotObvavia, and a
                // reply that is not a number goes to the general exception handler.
                double type = Convert.ToDouble(Port.NotEmptyReadLine(), new CultureInfo("en-US"));

                #region Device Specific Checks

                if (type >= 1 && type < 2)
                    return FileMatches(DeviceType.Motion, ErrorCode.H8NotMotion);
                if (type >= 10 && type <= 14)
                    return FileMatches(DeviceType.Heater, ErrorCode.H8NotHeater);
                if (type >= 24 && type <= 26)
                    return FileMatches(DeviceType.Perfusion, ErrorCode.H8NotPerfusion);

                #endregion

                _Error = new UpdateError(ErrorCode.H8NotObvavia);
                return false;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.H8Connection);
                return false;
            }
            catch (Exception e)
            {
                _Error = new UpdateError(ErrorCode.H8Exception, e.ToString());
                return false;
            }
        }
        bool FileMatches(DeviceType type, ErrorCode notType)
        {
            // _Type is set even when the file does not match, so it records what the card
            // reported.
            _Type = type;
            if (File.Type == type)
                return true;
            _Error = new UpdateError(notType);
            return false;
        }

        /// <summary>
        /// Sends one byte and returns the byte the card answers.
        /// </summary>
        byte SendByte(byte value)
        {
            // ReadByte blocks until a byte arrives or the current ReadTimeout passes, and the
            // TimeoutException it then throws becomes a connection error in the callers.
            Port.Write(new[] { value }, 0, 1);
            return (byte)Port.ReadByte();
        }
        bool EnterProgrammingMode()
        {
            try
            {
                if (Checks)
                {
                    Port.WriteLine("PROG");
                    // The one-second pause gives the card time to act on "PROG" at the old speed
                    // before the port is reopened at 9600 baud.
                    Thread.Sleep(1000);
                }
                Port.Close();
                Port.BaudRate = 9600;
                Port.Open();
                Port.DiscardInBuffer();
                // The short timeout keeps the 30 sync tries to about 6 s in all; a try that times
                // out is swallowed and the next one follows.
                Port.ReadTimeout = 200;

                bool sync = false;
                for (int t = 0; t < 30 && !sync; t++)
                {
                    try
                    {
                        sync = SendByte(SYNC) == SYNC;
                    }
                    catch (TimeoutException)
                    { }
                }
                if (!sync)
                {
                    _Error = new UpdateError(ErrorCode.H8BootFail1);
                    return false;
                }

                // The timeout is raised to 1 s now that the card is answering, and this value is
                // kept through the control program.
                Port.ReadTimeout = 1000;
                if (SendByte(BOOT) != ACK)
                {
                    _Error = new UpdateError(ErrorCode.H8BootFail2);
                    return false;
                }
                return true;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.H8Connection);
                return false;
            }
            catch (Exception e)
            {
                _Error = new UpdateError(ErrorCode.H8Exception, e.ToString());
                return false;
            }
        }
        bool SendControlProgram(byte[] code)
        {
            try
            {
                // The size goes high byte first, and each byte must be echoed back; for a size of
                // 0x1234, 0x12 is sent and then 0x34.
                byte high = (byte)(A20File.CONPROGSIZE >> 8);
                byte low = (byte)(A20File.CONPROGSIZE & 0xFF);
                if (SendByte(high) != high)
                {
                    _Error = new UpdateError(ErrorCode.H8BootFail3);
                    return false;
                }
                if (SendByte(low) != low)
                {
                    _Error = new UpdateError(ErrorCode.H8BootFail4);
                    return false;
                }
                // The control program is the first CONPROGSIZE bytes of the code; each one must be
                // echoed, and progress counts one per byte.
                for (int i = 0; i < A20File.CONPROGSIZE; i++)
                {
                    if (SendByte(code[i]) != code[i])
                    {
                        _Error = new UpdateError(ErrorCode.H8BootFail5, "Byte: " + i.To_US_String());
                        return false;
                    }
                    LineCompleate();
                }

                // the boot mode erases the flash before it starts the control program
                Port.ReadTimeout = 30000;
                if (Port.ReadByte() != ACK)
                {
                    _Error = new UpdateError(ErrorCode.H8BootFail6);
                    return false;
                }
                return true;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.H8ConnectionProg);
                return false;
            }
            catch (Exception e)
            {
                _Error = new UpdateError(ErrorCode.H8Exception, e.ToString());
                return false;
            }
        }
        bool SendCode(byte[] code)
        {
            try
            {
                Port.ReadTimeout = 1000;
                // The timeout drops back from 30 s. Blocks start at address 0 and go up in steps
                // of 128, so a failure on the second block is reported as 0x00080.
                for (int address = 0; address < code.Length; address += BLOCKSIZE)
                {
                    Port.Write(code, address, BLOCKSIZE);
                    if (Port.ReadByte() != ACK)
                    {
                        _Error = new UpdateError(ErrorCode.H8BootFail7, "Address: 0x" + address.ToString("X5"));
                        return false;
                    }
                    LineCompleate(BLOCKSIZE);
                }
                // After the last block, the card sends one more ACK once the flash is written; the
                // wait for it is up to 10 s.
                Port.ReadTimeout = 10000;
                if (Port.ReadByte() != ACK)
                {
                    _Error = new UpdateError(ErrorCode.H8BootFail8);
                    return false;
                }

                #region Complete

                // After a 3 s pause, the card is probed with a 500 ms timeout; if it stays silent,
                // a power cycle is requested, and the method still returns true.
                System.Threading.Thread.Sleep(3000);
                Port.ReadTimeout = 500;
                if (!Answers())
                    OnPowerCycleNeeded();

                #endregion
                return true;
            }
            catch (TimeoutException)
            {
                _Error = new UpdateError(ErrorCode.H8ConnectionProg);
                return false;
            }
            catch (Exception e)
            {
                _Error = new UpdateError(ErrorCode.H8Exception, e.ToString());
                return false;
            }
        }

        #endregion
    }
}
