/*
 * Backs up and restores a device's settings over a serial port by splitting them into four section
 * objects (general, control, move and home), which all share one port. BackupSettings first
 * repeats a fixed command line until the device answers with a fixed reply, for up to five tries.
 * It then has each section read its values in a fixed order. RestoreSettings sends no such command
 * and has the sections write their values back in the same order.
 */
using System;
using System.IO.Ports;
using System.Xml.Serialization;

namespace Obvavia.Update.Restore
{
    public class MotionV2Backup: Backup
    {
        [XmlElement("General")]
        private Obvavia.Update.Restore.Motion_2.GeneralBackup _General;

        [XmlElement("Control")]
        private Obvavia.Update.Restore.Motion_2.ControlBackup _Control;

        [XmlElement("Move")]
        private Obvavia.Update.Restore.Motion_2.MoveBackup _Move;

        [XmlElement("Home")]
        private Obvavia.Update.Restore.Motion_2.HomeBackup _Home;

        /// <summary>
        /// The port stays null and the sections are built without one. BackupSettings writes to
        /// _Port directly, so it needs an object made with the port-taking constructor.
        /// </summary>
        public MotionV2Backup()
        {
            this._BackupType = "M2";
            this._Port = null;
            this._General = new Obvavia.Update.Restore.Motion_2.GeneralBackup();
            this._Control = new Obvavia.Update.Restore.Motion_2.ControlBackup();
            this._Move = new Obvavia.Update.Restore.Motion_2.MoveBackup();
            this._Home = new Obvavia.Update.Restore.Motion_2.HomeBackup();
        }

        /// <summary>
        /// All four sections get the same port, so their commands go over one connection, one
        /// section after another.
        /// </summary>
        public MotionV2Backup(SerialPort port)
        {
            this._BackupType = "M2";
            this._Port = port;
            this._General = new Obvavia.Update.Restore.Motion_2.GeneralBackup(this._Port);
            this._Control = new Obvavia.Update.Restore.Motion_2.ControlBackup(this._Port);
            this._Move = new Obvavia.Update.Restore.Motion_2.MoveBackup(this._Port);
            this._Home = new Obvavia.Update.Restore.Motion_2.HomeBackup(this._Port);
        }

        public Obvavia.Update.Restore.Motion_2.GeneralBackup General
        {
            get { return this._General; }
            set { this._General = value; }
        }

        public Obvavia.Update.Restore.Motion_2.ControlBackup Control
        {
            get { return this._Control; }
            set { this._Control = value; }
        }

        public Obvavia.Update.Restore.Motion_2.MoveBackup Move
        {
            get { return this._Move; }
            set { this._Move = value; }
        }

        public Obvavia.Update.Restore.Motion_2.HomeBackup Home
        {
            get { return this._Home; }
            set { this._Home = value; }
        }

        public override void BackupSettings()
        {
            #region OBVAVIA Mode
            // Each try waits one second before it writes, so this step takes at least one second.
            // If no try gets the expected reply, the loop just ends and the sections still run.
            for (int cnt = 0; cnt < 5; ++cnt)
            {
                try
                {
                    System.Threading.Thread.Sleep(1000);

                    _Port.WriteLine("OBVAVIA");
                    // The reply must match exactly, trailing carriage return included. A
                    // TimeoutException is swallowed and counts as a failed try, but any other
                    // exception leaves the method.
                    if (_Port.ReadLine().Equals("Y519\r"))
                        break;
                }
                catch (TimeoutException)
                { }
            }
            #endregion

            this._General.BackupSettings();

            this._Control.BackupSettings();

            this._Move.BackupSettings();

            this._Home.BackupSettings();
        }

        /// <summary>
        /// This runs without the command loop above and goes straight to the sections.
        /// </summary>
        public override void RestoreSettings()
        {
            this._General.RestoreSettings();

            this._Control.RestoreSettings();

            this._Move.RestoreSettings();

            this._Home.RestoreSettings();
        }
    }
}
