/*
 * Copies the settings of the device on a serial port into nullable properties that XmlSerializer
 * can save, and later writes them back. BackupSettings first lets each of the four AxesBackup
 * objects read its own settings, then runs one getter per setting; each getter sends a query,
 * stores the parsed reply, and stores null if anything throws. RestoreSettings runs the same
 * order, axes first, and each setter returns at once on a null property, so a value that failed to
 * read is never written back. All exchanges share the SerialPort held in _Port, and PortClean
 * follows each of them.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using Obvavia.Update.Util;

namespace Obvavia.Update.Restore.Motion_2
{
    /// <summary>
    /// Extends Restore.Backup, which supplies _BackupType, _Port and the serial helpers used here
    /// (SendLineGetDouble, SendLineGetAck, PackBool, PortClean and the rest); their bodies are not
    /// in this class. Every value property is nullable because null links the two halves: a getter
    /// that fails stores null, and the matching setter sends nothing when it sees null. The
    /// XmlElement strings are the element names in saved backups, so changing one stops existing
    /// files from filling that property.
    /// </summary>
    public class MoveBackup : Restore.Backup
    {

        /* Public Variables to Save */
        #region "XML Settings"

        [XmlElement("Axes")] public AxesBackup[] Axes { get; set; }

        /// <summary>
        /// Top through ObjectiveChangeSpeed are read with SendLineGetDouble and written back as the
        /// command word, a space, and the value passed through ExtensionMethods.To_US_String. Axes,
        /// declared just above, holds the per-axis backups and gets four entries from NullFields.
        /// </summary>
        [XmlElement("Top")] public double? Top { get; set; }

        [XmlElement("TopZ")] public double? TopZ { get; set; }

        [XmlElement("JTop")] public double? JTop { get; set; }

        [XmlElement("JTopZ")] public double? JTopZ { get; set; }

        [XmlElement("First")] public double? First { get; set; }

        [XmlElement("FirstZ")] public double? FirstZ { get; set; }

        [XmlElement("Acc")] public double? Acc { get; set; }

        [XmlElement("AccZ")] public double? AccZ { get; set; }

        [XmlElement("JAcc")] public double? JAcc { get; set; }

        [XmlElement("JAccZ")] public double? JAccZ { get; set; }

        [XmlElement("ObjectiveChangeSpeed")] public double? ObjectiveChangeSpeed { get; set; }

        /// <summary>
        /// ReverseStep and the other bool? properties are read with SendLineGetBool and written
        /// through PackBool, so the text sent back is whatever PackBool produces, not
        /// bool.ToString.
        /// </summary>
        [XmlElement("ReverseStep")] public bool? ReverseStep { get; set; }

        /// <summary>
        /// StepSize uses the command word SETSTEP for both reading and writing; StepSize and SSX to
        /// SSA are read as Int32.
        /// </summary>
        [XmlElement("StepSize")] public int? StepSize { get; set; }

        [XmlElement("SSX")] public int? SSX { get; set; }

        [XmlElement("SSY")] public int? SSY { get; set; }

        [XmlElement("SSZ")] public int? SSZ { get; set; }

        [XmlElement("SSA")] public int? SSA { get; set; }

        /// <summary>
        /// ObjLift and ObjDisp are Int32 values, read with OBJLIFT and OBJDISP and written with the
        /// same words.
        /// </summary>
        [XmlElement("ObjLift")] public int? ObjLift { get; set; }

        [XmlElement("ObjDisp")] public int? ObjDisp { get; set; }

        [XmlElement("JSpeed")] public double? JSpeed { get; set; }

        [XmlElement("JSSpeed")] public double? JSSpeed { get; set; }

        /// <summary>
        /// Angle is read with ANGLE S but written with ANGLE followed by the number, so the query
        /// and the set command differ and must be changed separately.
        /// </summary>
        [XmlElement("Angle")] public ushort? Angle { get; set; }

        /// <summary>
        /// AngleZero, AngleM90 and AngleP90 come from one ANGLE R reply and are restored together
        /// in one command. AngleZero is a ushort while the other two are uint, so a first token
        /// above 65535 fails conversion and clears all three.
        /// </summary>
        [XmlElement("AngleZero")] public ushort? AngleZero { get; set; }

        [XmlElement("AngleM90")] public uint? AngleM90 { get; set; }

        [XmlElement("AngleP90")] public uint? AngleP90 { get; set; }

        /// <summary>
        /// Highl, Lowl, InTolerance and OutTolerance are read with SendLineGetUInt16 and written
        /// with the same command words they are read with.
        /// </summary>
        [XmlElement("Highl")] public ushort? Highl { get; set; }

        [XmlElement("Lowl")] public ushort? Lowl { get; set; }

        [XmlElement("InTolerance")] public ushort? InTolerance { get; set; }

        [XmlElement("OutTolerance")] public ushort? OutTolerance { get; set; }

        /// <summary>
        /// Jerk, JerkZ and ObjNow are read with SendLineGetByte.
        /// </summary>
        [XmlElement("Jerk")] public byte? Jerk { get; set; }

        [XmlElement("JerkZ")] public byte? JerkZ { get; set; }

        /// <summary>
        /// ObjNow is read with OBJ but restored with OBJ O, and only when it holds 1 or 2; any
        /// other value, null included, stays in the backup but is never sent.
        /// </summary>
        [XmlElement("ObjNow")] public byte? ObjNow { get; set; }

        /// <summary>
        /// AutoAngle is read with ANGLE A ? and written with ANGLE A plus PackBool output;
        /// Trapezoid has the same pairing with TRAPEZOID ?.
        /// </summary>
        [XmlElement("AutoAngle")] public bool? AutoAngle { get; set; }

        [XmlElement("Approach")] public bool? Approach { get; set; }

        [XmlElement("NegativeAngles")] public bool? NegativeAngles { get; set; }

        [XmlElement("XLeftRotary")] public bool? XLeftRotary { get; set; }

        [XmlElement("Trapezoid")] public bool? Trapezoid { get; set; }

        [XmlElement("ObjFollow")] public bool? ObjFollow { get; set; }

        /// <summary>
        /// A, B, C and D are filled together from one FQ A reply. They are restored only when all
        /// four are non-null, in a single FQ A command with the four values in that order.
        /// </summary>
        [XmlElement("A")] public double? A { get; set; }

        [XmlElement("B")] public double? B { get; set; }

        [XmlElement("C")] public double? C { get; set; }

        [XmlElement("D")] public double? D { get; set; }

        /// <summary>
        /// Z, FollowID, FollowOffset and FollowMaster use FQ with a one-letter sub-command (Z, I,
        /// O, M), and the same letter serves for query and set.
        /// </summary>
        [XmlElement("Z")] public bool? Z { get; set; }

        [XmlElement("FollowID")] public byte? FollowID { get; set; }

        /// <summary>
        /// FollowOffset is parsed with Position.PopulateXYZ on backup and sent back with PrintXYZ
        /// on restore.
        /// </summary>
        [XmlElement("FollowOffset")] public Position FollowOffset { get; set; }

        [XmlElement("FollowMaster")] public bool? FollowMaster { get; set; }

        /// <summary>
        /// Obj1Desc and Obj2Desc are free text; the setters append the string unchanged after the
        /// command word and a space.
        /// </summary>
        [XmlElement("Obj1Desc")] public string Obj1Desc { get; set; }

        [XmlElement("Obj2Desc")] public string Obj2Desc { get; set; }

        /// <summary>
        /// Position is parsed from the P ? reply with PopulateXYZA but sent back with PrintXYZ, so
        /// the restore sends whatever PrintXYZ writes from it.
        /// </summary>
        [XmlElement("Position")] public Position Position { get; set; }
        #endregion

        /* Empty Constructor for the XML Parser */

        public MoveBackup()
        {
            // The parameterless constructor leaves _Port null, and NullFields passes that null to
            // every AxesBackup it creates. XmlSerializer needs this constructor to build the
            // object before it fills the properties.
            _BackupType = "-";
            _Port = null;
            // NullFields comes after the port assignment because it reads _Port.
            NullFields();
        }
        
        /* Constructor */
        public MoveBackup(System.IO.Ports.SerialPort port)
        {
            _BackupType = "-";
            // _Port must be assigned before NullFields runs, because NullFields passes _Port into
            // each new AxesBackup. If these two lines were swapped, every axis would get a null
            // port.
            _Port = port; //set serial port
            NullFields();
        }

        /* Backup Method to Override */
        public override void BackupSettings()
        {

            // The axes are read before any device-wide setting. A byte counter is enough for the
            // four-element array that NullFields creates.
            for (byte i = 0; i < Axes.Count(); i++)
            {
                // Each AxesBackup reads its own settings through its own BackupSettings; their
                // failures are handled inside that class, not here.
                Axes[i].BackupSettings();
            }

            /* Getters */

            GetTop();

            GetTopZ();

            GetJTop();

            GetJTopZ();

            GetFirst();

            GetFirstZ();

            GetAcc();

            GetAccZ();

            GetJAcc();

            GetJAccZ();

            GetObjectiveChangeSpeed();

            GetReverseStep();

            GetStepSize();

            GetSSX();

            GetSSY();

            GetSSZ();

            GetSSA();

            GetObjLift();

            GetObjDisp();

            GetJSpeed();

            GetJSSpeed();

            GetAngle();

            // One call fills AngleZero, AngleM90 and AngleP90 from a single ANGLE R reply, so
            // there is one getter for the three of them.
            GetAngleCalibration();

            GetHighl();

            GetLowl();

            GetInTolerance();

            GetOutTolerance();

            GetJerk();

            GetJerkZ();

            GetObjNow();

            GetAutoAngle();

            GetApproach();

            GetNegativeAngles();

            GetXLeftRotary();

            GetTrapezoid();

            GetObjFollow();

            // One call fills A, B, C and D from a single FQ A reply.
            GetABCD();

            GetZ();

            GetFollowID();

            GetFollowOffset();

            GetFollowMaster();

            GetObj1Desc();

            GetObj2Desc();

            // Position is read last, after every setting.
            GetPosition();

        }

        /* Restore Method to Override */
        public override void RestoreSettings()
        {

            // Restore mirrors the backup order: axes first, then the device-wide setters in the
            // same sequence as the getters. A setter that uses up its retries does not stop the
            // sequence. No setter catches an exception from SendLineGetAck, so such an exception
            // ends RestoreSettings at that point.
            for (byte i = 0; i < Axes.Count(); i++)
            {
                Axes[i].RestoreSettings();
            }

            /* Setters */
            SetTop();

            SetTopZ();

            SetJTop();

            SetJTopZ();

            SetFirst();

            SetFirstZ();

            SetAcc();

            SetAccZ();

            SetJAcc();

            SetJAccZ();

            SetObjectiveChangeSpeed();

            SetReverseStep();

            SetStepSize();

            SetSSX();

            SetSSY();

            SetSSZ();

            SetSSA();

            SetObjLift();

            SetObjDisp();

            SetJSpeed();

            SetJSSpeed();

            SetAngle();

            // Sends the three calibration values in one command, and only if all three were read.
            SetAngleCalibration();

            SetHighl();

            SetLowl();

            SetInTolerance();

            SetOutTolerance();

            SetJerk();

            SetJerkZ();

            // SetObjNow is the only setter gated on specific values rather than on null.
            SetObjNow();

            SetAutoAngle();

            SetApproach();

            SetNegativeAngles();

            SetXLeftRotary();

            SetTrapezoid();

            SetObjFollow();

            // Sends A to D in one command, and only when all four are present.
            SetABCD();

            SetZ();

            SetFollowID();

            SetFollowOffset();

            SetFollowMaster();

            SetObj1Desc();

            SetObj2Desc();

            // Position is restored last, so the position command goes out only after every setting
            // above has had its attempts.
            SetPosition();

        }

        /// <summary>
        /// Resets every property to null and replaces Axes with four fresh AxesBackup objects,
        /// numbered 0 to 3, which share _Port. Both constructors call it, so a new instance has
        /// nothing to restore until BackupSettings or XmlSerializer fills it.
        /// </summary>
        private void NullFields()
        {

            Top = null;

            TopZ = null;

            JTop = null;

            JTopZ = null;

            First = null;

            FirstZ = null;

            Acc = null;

            AccZ = null;

            JAcc = null;

            JAccZ = null;

            ObjectiveChangeSpeed = null;

            // Axes is rebuilt here, so calling NullFields again discards any axis data already
            // read.
            Axes = new AxesBackup[4];
            for (byte i = 0; i < Axes.Count(); i++)
            {
                // Each AxesBackup gets the shared port and its index i, from 0 to 3 across the
                // four entries.
                Axes[i] = new AxesBackup(_Port, i);
            }

            ReverseStep = null;

            StepSize = null;

            SSX = null;

            SSY = null;

            SSZ = null;

            SSA = null;

            ObjLift = null;

            ObjDisp = null;

            JSpeed = null;

            JSSpeed = null;

            Angle = null;

            AngleZero = null;

            AngleM90 = null;

            AngleP90 = null;

            Highl = null;

            Lowl = null;

            InTolerance = null;

            OutTolerance = null;

            Jerk = null;

            JerkZ = null;

            ObjNow = null;

            AutoAngle = null;

            Approach = null;

            NegativeAngles = null;

            XLeftRotary = null;

            Trapezoid = null;

            ObjFollow = null;

            A = null;

            B = null;

            C = null;

            D = null;

            Z = null;

            FollowID = null;

            FollowOffset = null;

            FollowMaster = null;

            Obj1Desc = null;

            Obj2Desc = null;

            Position = null;

        }

        #region "Getters"

        /// <summary>
        /// Every single-value getter has this shape: send one query, parse the reply with the typed
        /// helper, and on any exception store null so the matching setter skips the value. The
        /// finally block runs PortClean whether the read worked or not, before the next getter
        /// sends anything.
        /// </summary>
        private void GetTop()
        {
            try
            {
                Top = SendLineGetDouble("TOP");
            }
            catch (Exception ex)
            {
                // The exception object is dropped; null is the only trace of a failed read.
                Top = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetTopZ()
        {
            try
            {
                // The Z-suffixed commands (TOPZ, JTOPZ, FIRSTZ, ACCZ, JACCZ, JERKZ) are separate
                // settings from their plain counterparts, each with its own property.
                TopZ = SendLineGetDouble("TOPZ");
            }
            catch (Exception ex)
            {
                TopZ = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetJTop()
        {
            try
            {
                JTop = SendLineGetDouble("JTOP");
            }
            catch (Exception ex)
            {
                JTop = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetJTopZ()
        {
            try
            {
                JTopZ = SendLineGetDouble("JTOPZ");
            }
            catch (Exception ex)
            {
                JTopZ = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetFirst()
        {
            try
            {
                First = SendLineGetDouble("FIRST");
            }
            catch (Exception ex)
            {
                First = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetFirstZ()
        {
            try
            {
                FirstZ = SendLineGetDouble("FIRSTZ");
            }
            catch (Exception ex)
            {
                FirstZ = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetAcc()
        {
            try
            {
                Acc = SendLineGetDouble("ACC");
            }
            catch (Exception ex)
            {
                Acc = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetAccZ()
        {
            try
            {
                AccZ = SendLineGetDouble("ACCZ");
            }
            catch (Exception ex)
            {
                AccZ = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetJAcc()
        {
            try
            {
                JAcc = SendLineGetDouble("JACC");
            }
            catch (Exception ex)
            {
                JAcc = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetJAccZ()
        {
            try
            {
                JAccZ = SendLineGetDouble("JACCZ");
            }
            catch (Exception ex)
            {
                JAccZ = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetObjectiveChangeSpeed()
        {
            try
            {
                // OBJS is the command word for ObjectiveChangeSpeed on both the read and the
                // write.
                ObjectiveChangeSpeed = SendLineGetDouble("OBJS");
            }
            catch (Exception ex)
            {
                ObjectiveChangeSpeed = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetReverseStep()
        {
            try
            {
                // A reply that SendLineGetBool cannot turn into a bool throws and leaves
                // ReverseStep null.
                ReverseStep = SendLineGetBool("REVS");
            }
            catch (Exception ex)
            {
                ReverseStep = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetStepSize()
        {
            try
            {
                // The query word is SETSTEP, and SetStepSize sends the same word followed by the
                // value.
                StepSize = SendLineGetInt32("SETSTEP");
            }
            catch (Exception ex)
            {
                StepSize = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetSSX()
        {
            try
            {
                SSX = SendLineGetInt32("SSX");
            }
            catch (Exception ex)
            {
                SSX = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetSSY()
        {
            try
            {
                SSY = SendLineGetInt32("SSY");
            }
            catch (Exception ex)
            {
                SSY = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetSSZ()
        {
            try
            {
                SSZ = SendLineGetInt32("SSZ");
            }
            catch (Exception ex)
            {
                SSZ = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetSSA()
        {
            try
            {
                SSA = SendLineGetInt32("SSA");
            }
            catch (Exception ex)
            {
                SSA = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetObjLift()
        {
            try
            {
                ObjLift = SendLineGetInt32("OBJLIFT");
            }
            catch (Exception ex)
            {
                ObjLift = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetObjDisp()
        {
            try
            {
                ObjDisp = SendLineGetInt32("OBJDISP");
            }
            catch (Exception ex)
            {
                ObjDisp = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetJSpeed()
        {
            try
            {
                JSpeed = SendLineGetDouble("JSPEED");
            }
            catch (Exception ex)
            {
                JSpeed = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetJSSpeed()
        {
            try
            {
                JSSpeed = SendLineGetDouble("JSSPEED");
            }
            catch (Exception ex)
            {
                JSSpeed = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetAngle()
        {
            try
            {
                // ANGLE S is the query for the current angle; SetAngle writes with ANGLE and the
                // number instead.
                Angle = SendLineGetUInt16("ANGLE S");
            }
            catch (Exception ex)
            {
                Angle = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetAngleCalibration()
        {
            try
            {

                /* get angle zero, m90, and p90 */
                string[] cmdOutput = SendLineGetLine("ANGLE R").Split(new char[] { });

                // Split with an empty separator array breaks on white space, so a reply of "512
                // 100 900" gives three tokens: AngleZero 512, AngleM90 100, AngleP90 900. With
                // fewer than three tokens nothing is assigned and the properties keep their
                // earlier values, which are null on a fresh instance. Tokens past the third are
                // ignored. Two spaces in a row produce an empty token, which the Convert calls
                // reject, sending control to the catch.
                if (cmdOutput.Count() >= 3)
                {
                    // Convert.ToUInt16 throws on a non-number or on anything outside 0 to 65535.
                    // That one failure sends control to the catch, which also clears values
                    // already assigned in this block.
                    AngleZero = Convert.ToUInt16(cmdOutput[0]);
                    AngleM90 = Convert.ToUInt32(cmdOutput[1]);
                    AngleP90 = Convert.ToUInt32(cmdOutput[2]);
                }
            }
            catch (Exception ex)
            {
                // All three are cleared together, so SetAngleCalibration, which needs every one of
                // them, sends nothing after a partial read.
                AngleZero = null;
                AngleM90 = null;
                AngleP90 = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetHighl()
        {
            try
            {
                Highl = SendLineGetUInt16("HIGHL");
            }
            catch (Exception ex)
            {
                Highl = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetLowl()
        {
            try
            {
                Lowl = SendLineGetUInt16("LOWL");
            }
            catch (Exception ex)
            {
                Lowl = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetInTolerance()
        {
            try
            {
                InTolerance = SendLineGetUInt16("INTOL");
            }
            catch (Exception ex)
            {
                InTolerance = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetOutTolerance()
        {
            try
            {
                OutTolerance = SendLineGetUInt16("OUTTOL");
            }
            catch (Exception ex)
            {
                OutTolerance = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetJerk()
        {
            try
            {
                // Jerk arrives as a byte; SetJerk converts it back with To_US_String.
                Jerk = SendLineGetByte("JERK");
            }
            catch (Exception ex)
            {
                Jerk = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetJerkZ()
        {
            try
            {
                JerkZ = SendLineGetByte("JERKZ");
            }
            catch (Exception ex)
            {
                JerkZ = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetObjNow()
        {
            try
            {
                // OBJ reads the active objective as a byte; SetObjNow restores it only when it is
                // 1 or 2.
                ObjNow = SendLineGetByte("OBJ");
            }
            catch (Exception ex)
            {
                ObjNow = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetAutoAngle()
        {
            try
            {
                // The query has a trailing question mark, while SetAutoAngle sends ANGLE A
                // followed by PackBool output.
                AutoAngle = SendLineGetBool("ANGLE A ?");
            }
            catch (Exception ex)
            {
                AutoAngle = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetApproach()
        {
            try
            {
                Approach = SendLineGetBool("APPROACH");
            }
            catch (Exception ex)
            {
                Approach = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetNegativeAngles()
        {
            try
            {
                NegativeAngles = SendLineGetBool("NEGANGLES");
            }
            catch (Exception ex)
            {
                NegativeAngles = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetXLeftRotary()
        {
            try
            {
                XLeftRotary = SendLineGetBool("XLEFTR");
            }
            catch (Exception ex)
            {
                XLeftRotary = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetTrapezoid()
        {
            try
            {
                // As with ANGLE A, the read form ends in a question mark that the set form lacks.
                Trapezoid = SendLineGetBool("TRAPEZOID ?");
            }
            catch (Exception ex)
            {
                Trapezoid = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetObjFollow()
        {
            try
            {
                ObjFollow = SendLineGetBool("OBJF");
            }
            catch (Exception ex)
            {
                ObjFollow = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetABCD()
        {
            try
            {
                string[] cmdOut = SendLineGetLine("FQ A").Split(new char[] { });

                // The white-space-separated tokens of the FQ A reply become A to D in order. They
                // are parsed with InvariantCulture, so the dot is the decimal separator whatever
                // the machine's culture: "0.5 1 2.25 -3" gives A 0.5, B 1, C 2.25, D -3. With
                // fewer than four tokens nothing changes, and a token that fails to parse clears
                // all four in the catch.
                if (cmdOut.Count() >= 4)
                {
                    A = Convert.ToDouble(cmdOut[0], System.Globalization.CultureInfo.InvariantCulture);
                    B = Convert.ToDouble(cmdOut[1], System.Globalization.CultureInfo.InvariantCulture);
                    C = Convert.ToDouble(cmdOut[2], System.Globalization.CultureInfo.InvariantCulture);
                    D = Convert.ToDouble(cmdOut[3], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                // All four are cleared so SetABCD, which needs every one of them, sends nothing
                // after a partial parse.
                A = null;
                B = null;
                C = null;
                D = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetZ()
        {
            try
            {
                // FQ Z yields a bool, which is restored through PackBool.
                Z = SendLineGetBool("FQ Z");
            }
            catch (Exception ex)
            {
                Z = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetFollowID()
        {
            try
            {
                FollowID = SendLineGetByte("FQ I");
            }
            catch (Exception ex)
            {
                FollowID = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetFollowOffset()
        {
            try
            {
                // The raw FQ O line goes to Position.PopulateXYZ, whose rules decide which replies
                // are valid; any exception it throws leaves FollowOffset null.
                string output = SendLineGetLine("FQ O");
                FollowOffset = Position.PopulateXYZ(output);
            }
            catch (Exception ex)
            {
                FollowOffset = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetFollowMaster()
        {
            try
            {
                // FQ M yields a bool, which is restored through PackBool.
                FollowMaster = SendLineGetBool("FQ M");
            }
            catch (Exception ex)
            {
                FollowMaster = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetObj1Desc()
        {
            try
            {
                // SendLineGetLineNot is given two strings along with the command. The text it
                // returns is stored as the description, and a failure stores null so SetObj1Desc
                // sends nothing.
                Obj1Desc = SendLineGetLineNot("OBJ1DESC", new string[] { "E,1", "@" });
            }
            catch (Exception ex)
            {
                Obj1Desc = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetObj2Desc()
        {
            try
            {
                // Same as Obj1Desc but with OBJ2DESC; the two descriptions are read independently,
                // so one can succeed while the other is null.
                Obj2Desc = SendLineGetLineNot("OBJ2DESC", new string[] { "E,1", "@" });
            }
            catch (Exception ex)
            {
                Obj2Desc = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetPosition()
        {
            try
            {
                // P ? returns the current position, which PopulateXYZA parses; SetPosition later
                // writes only what PrintXYZ produces from it.
                string output = SendLineGetLine("P ?");
                Position = Position.PopulateXYZA(output);
            }
            catch (Exception ex)
            {
                Position = null;
            }
            finally
            {
                PortClean();
            }
        }

        #endregion

        #region "Setters"

        /// <summary>
        /// Every single-value setter has this shape: return at once if the property is null,
        /// otherwise send the command with the value, up to five times, until SendLineGetAck
        /// reports an acknowledgement. PortClean runs after each refused attempt and once more
        /// after the loop, so a value accepted on the first try gets one PortClean and one refused
        /// five times gets six. If all five attempts are refused, the method still returns normally
        /// and the restore carries on.
        /// </summary>
        private void SetTop()
        {
            if (Top == null) return;

            // The loop bound of 5 is the attempt limit; i is only a counter.
            for (int i = 0; i < 5; i++)
            {
                // No try block surrounds this call, so an exception from SendLineGetAck leaves the
                // setter and RestoreSettings at once and skips both PortClean calls.
                if (SendLineGetAck("TOP " + ExtensionMethods.To_US_String(Top.Value)))
                {
                    break;
                }
                // Runs only after a refused attempt, before the same command is sent again.
                PortClean();
            }
            // Runs whether the loop ended by break or after five attempts.
            PortClean();
        }

        private void SetTopZ()
        {
            // TOPZ is a setting separate from TOP, restored only if its own read succeeded.
            if (TopZ == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("TOPZ " + ExtensionMethods.To_US_String(TopZ.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetJTop()
        {
            if (JTop == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("JTOP " + ExtensionMethods.To_US_String(JTop.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetJTopZ()
        {
            if (JTopZ == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("JTOPZ " + ExtensionMethods.To_US_String(JTopZ.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetFirst()
        {
            if (First == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("FIRST " + ExtensionMethods.To_US_String(First.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetFirstZ()
        {
            if (FirstZ == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("FIRSTZ " + ExtensionMethods.To_US_String(FirstZ.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetAcc()
        {
            if (Acc == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("ACC " + ExtensionMethods.To_US_String(Acc.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetAccZ()
        {
            if (AccZ == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("ACCZ " + ExtensionMethods.To_US_String(AccZ.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetJAcc()
        {
            if (JAcc == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("JACC " + ExtensionMethods.To_US_String(JAcc.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetJAccZ()
        {
            if (JAccZ == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("JACCZ " + ExtensionMethods.To_US_String(JAccZ.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetObjectiveChangeSpeed()
        {
            if (ObjectiveChangeSpeed == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("OBJS " + ExtensionMethods.To_US_String(ObjectiveChangeSpeed.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetReverseStep()
        {
            if (ReverseStep == null) return;

            for (int i = 0; i < 5; i++)
            {
                // PackBool turns the flag into the text sent on the line; the bool setters differ
                // from the numeric ones only in this conversion.
                if (SendLineGetAck("REVS " + PackBool(ReverseStep.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetStepSize()
        {
            if (StepSize == null) return;

            for (int i = 0; i < 5; i++)
            {
                // StepSize is an int, so the Int32 form of To_US_String is used here.
                if (SendLineGetAck("SETSTEP " + ExtensionMethods.To_US_String(StepSize.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetSSX()
        {
            if (SSX == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("SSX " + ExtensionMethods.To_US_String(SSX.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetSSY()
        {
            if (SSY == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("SSY " + ExtensionMethods.To_US_String(SSY.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetSSZ()
        {
            if (SSZ == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("SSZ " + ExtensionMethods.To_US_String(SSZ.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetSSA()
        {
            if (SSA == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("SSA " + ExtensionMethods.To_US_String(SSA.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetObjLift()
        {
            if (ObjLift == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("OBJLIFT " + ExtensionMethods.To_US_String(ObjLift.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetObjDisp()
        {
            if (ObjDisp == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("OBJDISP " + ExtensionMethods.To_US_String(ObjDisp.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetJSpeed()
        {
            if (JSpeed == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("JSPEED " + ExtensionMethods.To_US_String(JSpeed.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetJSSpeed()
        {
            if (JSSpeed == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("JSSPEED " + ExtensionMethods.To_US_String(JSSpeed.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetAngle()
        {
            if (Angle == null) return;

            for (int i = 0; i < 5; i++)
            {
                // Writes with ANGLE and the value, not ANGLE S, which is used only for reading.
                if (SendLineGetAck("ANGLE " + ExtensionMethods.To_US_String(Angle.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetAngleCalibration()
        {
            // Returns if any calibration value is missing, because the command carries all three.
            // With AngleZero 512, AngleM90 100 and AngleP90 900, the line is ANGLE R followed by
            // the three To_US_String results in that order, separated by single spaces.
            if (AngleZero == null) return;
            if (AngleM90 == null) return;
            if (AngleP90 == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("ANGLE R " + ExtensionMethods.To_US_String(AngleZero.Value) + " " + ExtensionMethods.To_US_String(AngleM90.Value) + " " + ExtensionMethods.To_US_String(AngleP90.Value)))
                {
                    break;
                }
                PortClean();
            }

            PortClean();
        }

        private void SetHighl()
        {
            if (Highl == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("HIGHL " + ExtensionMethods.To_US_String(Highl.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetLowl()
        {
            if (Lowl == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("LOWL " + ExtensionMethods.To_US_String(Lowl.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetInTolerance()
        {
            if (InTolerance == null) return;

            for (int i = 0; i < 5; i++)
            {
                // INTOL is sent with the ushort value, the same word used to read it.
                if (SendLineGetAck("INTOL " + ExtensionMethods.To_US_String(InTolerance.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetOutTolerance()
        {
            if (OutTolerance == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("OUTTOL " + ExtensionMethods.To_US_String(OutTolerance.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetJerk()
        {
            if (Jerk == null) return;

            for (int i = 0; i < 5; i++)
            {
                // Jerk is a byte, so To_US_String is called with a byte value here.
                if (SendLineGetAck("JERK " + ExtensionMethods.To_US_String(Jerk.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetJerkZ()
        {
            if (JerkZ == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("JERKZ " + ExtensionMethods.To_US_String(JerkZ.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetObjNow()
        {
            // Comparing a nullable byte to 1 or 2 gives false when ObjNow is null, so null, 0 and
            // values above 2 all skip the command. The set command is OBJ O followed by the
            // number, unlike the getter's OBJ; ObjNow 2 sends OBJ O plus To_US_String(2).
            if (ObjNow == 1 || ObjNow == 2) //set only if objective is 1 or 2
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("OBJ O " + ExtensionMethods.To_US_String(ObjNow.Value)))
                    {
                        break;
                    }
                    PortClean();
                }
                // This PortClean is inside the if, so the port is not touched when ObjNow is
                // outside 1 and 2.
                PortClean();

            }
        }

        private void SetAutoAngle()
        {
            if (AutoAngle == null) return;

            for (int i = 0; i < 5; i++)
            {
                // ANGLE A is followed by PackBool output; the ? suffix belongs only to the query.
                if (SendLineGetAck("ANGLE A " + PackBool(AutoAngle.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetApproach()
        {
            if (Approach == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("APPROACH " + PackBool(Approach.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetNegativeAngles()
        {
            if (NegativeAngles == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("NEGANGLES " + PackBool(NegativeAngles.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetXLeftRotary()
        {
            if (XLeftRotary == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("XLEFTR " + PackBool(XLeftRotary.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetTrapezoid()
        {
            if (Trapezoid == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("TRAPEZOID " + PackBool(Trapezoid.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetObjFollow()
        {
            if (ObjFollow == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("OBJF " + PackBool(ObjFollow.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetABCD()
        {
            // All four must be present because the FQ A command sends A, B, C and D together, in
            // that order, separated by single spaces; one missing value means none are sent.
            if (A == null) return;
            if (B == null) return;
            if (C == null) return;
            if (D == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("FQ A " + ExtensionMethods.To_US_String(A.Value) + " " + ExtensionMethods.To_US_String(B.Value) + " " + ExtensionMethods.To_US_String(C.Value) + " " + ExtensionMethods.To_US_String(D.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetZ()
        {
            if (Z == null) return;

            for (int i = 0; i < 5; i++)
            {
                // FQ Z is sent with PackBool output, the same sub-command letter used for reading.
                if (SendLineGetAck("FQ Z " + PackBool(Z.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetFollowID()
        {
            if (FollowID == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("FQ I " + ExtensionMethods.To_US_String(FollowID.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetFollowOffset()
        {
            if (FollowOffset == null) return;

            for (int i = 0; i < 5; i++)
            {
                // PrintXYZ builds the text after FQ O. FollowOffset was filled by PopulateXYZ, so
                // the two must agree on format for the value to survive a round trip.
                if (SendLineGetAck("FQ O " + FollowOffset.PrintXYZ()))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetFollowMaster()
        {
            if (FollowMaster == null) return;

            for (int i = 0; i < 5; i++)
            {
                if (SendLineGetAck("FQ M " + PackBool(FollowMaster.Value)))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetObj1Desc()
        {
            if (Obj1Desc == null) return;

            for (int i = 0; i < 5; i++)
            {
                // ToString on a string returns the same text, so the description is sent as
                // stored; any spaces in it simply become part of the command line.
                if (SendLineGetAck("OBJ1DESC " + Obj1Desc.ToString()))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetObj2Desc()
        {
            if (Obj2Desc == null) return;

            for (int i = 0; i < 5; i++)
            {
                // Sent independently of Obj1Desc, so one description can be restored while the
                // other is skipped.
                if (SendLineGetAck("OBJ2DESC " + Obj2Desc.ToString()))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        private void SetPosition()
        {
            if (Position == null) return;

            for (int i = 0; i < 5; i++)
            {
                // Sends P followed by PrintXYZ's text. As the last setter, it runs after every
                // other value has been tried.
                if (SendLineGetAck("P " + Position.PrintXYZ()))
                {
                    break;
                }
                PortClean();
            }
            PortClean();
        }

        #endregion

    }
}
