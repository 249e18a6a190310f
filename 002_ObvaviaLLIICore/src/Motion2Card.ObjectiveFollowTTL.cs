/*
 * Mirrors a set of motion-controller settings in private cache fields and moves them over
 * m_Connection as text commands: the REVU/REVM/REVS flags, the objective changer and its
 * calibration, the follow calibration and its ABCD values, and the settings of three TTL channels.
 * Most settings come as a pair: an Update method that queries the device and stores the reply, and
 * a Set method that writes the cache first and then sends the new value. A timeout goes to
 * TimeOutIncrement with the calling method's name, and a FormatException or OverflowException goes
 * to FormatErrorIncrement; none of these are rethrown. The objective number and the
 * objective-follow flag are taken from a condensor card instead of this card's own connection
 * whenever FindCondensor leaves _CondensorCard set. Numbers are written with the en-US culture, so
 * decimals always go out with a point.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using Obvavia.LLII_Core.Util;
using System.Windows.Threading;
using System.Windows;

namespace Obvavia.LLII_Core
{
    public partial class Motion2Card : Card, IComparable, IMotionCard
    {
        #region Local Functions
        /// <summary>
        /// Hands _RDA by reference to the shared Update helper with the "REVU A" query, then makes
        /// its own direct boolean read of "REVU A"; whenever that read succeeds, its result is what
        /// remains in _RDA.
        /// </summary>
        private void UpdateRDA()
        {
            Update(ref this._RDA, "REVU A");
            try
            {
                // The catches below cover only this direct read: a timeout is counted under this
                // method's name, and a FormatException or OverflowException is counted as a format
                // error, so the caller never sees the failure.
                _RDA = m_Connection.SendLineGetBoolean("REVU A");
            }
            catch (TimeoutException)
            {
                // MethodBase.GetCurrentMethod().Name evaluates to "UpdateRDA" here, so each
                // timeout is reported under the method that issued the query.
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                return;
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
       }

        /// <summary>
        /// Every Set method in this file uses the same order: the cache changes before the command
        /// is sent. If SendLine times out, _RDA already holds ra even though the device may not
        /// have received it. Only TimeoutException is caught, so any other exception reaches the
        /// caller.
        /// </summary>
        private void SetRDA(bool ra)
        {
            try
            {
                _RDA = ra;
                // The flag goes out as a 1 or a 0 after the query text, so SetRDA(true) sends
                // "REVU A 1".
                if (_RDA)
                    m_Connection.SendLine("REVU A 1");
                else
                    m_Connection.SendLine("REVU A 0");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Has no try block of its own; whatever error handling applies is done inside the Update
        /// helper.
        /// </summary>
        private void UpdateRMX()
        {
            Update(ref this._RMX, "REVM X");
        }

        /// <summary>
        /// Same order as SetRDA: _RMX is set first, then "REVM X 1" or "REVM X 0" is sent.
        /// </summary>
        private void SetRMX(bool rx)
        {
            try
            {
                _RMX = rx;
                if (_RMX)
                    m_Connection.SendLine("REVM X 1");
                else
                    m_Connection.SendLine("REVM X 0");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the Y flag only through the Update helper, with the query "REVM Y".
        /// </summary>
        private void UpdateRMY()
        {
            Update(ref this._RMY, "REVM Y");
        }

        /// <summary>
        /// Mirrors SetRMX for the Y flag; after a timeout, _RMY still holds ry.
        /// </summary>
        private void SetRMY(bool ry)
        {
            try
            {
                _RMY = ry;
                if (_RMY)
                    m_Connection.SendLine("REVM Y 1");
                else
                    m_Connection.SendLine("REVM Y 0");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the Z flag only through the Update helper, with "REVM Z".
        /// </summary>
        private void UpdateRMZ()
        {
            Update(ref this._RMZ, "REVM Z");
        }

        /// <summary>
        /// Mirrors SetRMX for Z, sending "REVM Z 1" or "REVM Z 0".
        /// </summary>
        private void SetRMZ(bool rz)
        {
            try
            {
                _RMZ = rz;
                if (_RMZ)
                    m_Connection.SendLine("REVM Z 1");
                else
                    m_Connection.SendLine("REVM Z 0");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the A flag of the REVM group through the Update helper; it is separate from the
        /// REVU A flag held in _RDA.
        /// </summary>
        private void UpdateRMA()
        {
            Update(ref this._RMA, "REVM A");
        }

        /// <summary>
        /// Mirrors SetRMX for "REVM A" and writes _RMA, not _RDA.
        /// </summary>
        private void SetRMA(bool ra)
        {
            try
            {
                _RMA = ra;
                if (_RMA)
                    m_Connection.SendLine("REVM A 1");
                else
                    m_Connection.SendLine("REVM A 0");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// "REVS" takes no axis letter, so the query is the bare command.
        /// </summary>
        private void UpdateRS()
        {
            Update(ref this._RS, "REVS");
        }

        /// <summary>
        /// Sends "REVS 1" or "REVS 0" after setting _RS.
        /// </summary>
        private void SetRS(bool rs)
        {
            try
            {
                _RS = rs;
                if (_RS)
                    m_Connection.SendLine("REVS 1");
                else
                    m_Connection.SendLine("REVS 0");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Picks the OBJCAL argument from the Objective property: exactly 1 sends "OBJCAL 1", and
        /// any other value, including 0, sends "OBJCAL 2". No cache field changes here.
        /// </summary>
        public void SetCalibrateObjective()
        {
            try
            {
                if (Objective == 1)
                    m_Connection.SendLine("OBJCAL 1");
                else
                    m_Connection.SendLine("OBJCAL 2");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Sends a bare "OBJCAL" and stores the numeric reply in _ObjDisp, the same cache that
        /// UpdateObjectiveDisp and SetObjectiveDisp use. After a successful commit, the
        /// displacement value therefore matches the controller's result without a separate OBJDISP
        /// query. Exceptions other than TimeoutException are not caught here.
        /// </summary>
        public void CommitCalibrateObjective()
        {
            try
            {
                _ObjDisp = m_Connection.SendLineGetDouble("OBJCAL");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The objective-change speed, slow speed and slow distance are read only through the
        /// Update helper, with the queries OBJS, OBJSS and OBJSD.
        /// </summary>
        private void UpdateObjectiveChangeSpeed()
        {
            Update(ref this._ObjChangeSpeed, "OBJS");
        }

        private void UpdateObjectiveChangeSlowSpeed()
        {
            Update(ref _ObjectiveChangeSlowSpeed, "OBJSS");
        }

        private void UpdateObjectiveChangeSlowDistance()
        {
            Update(ref _ObjectiveChangeSlowDistance, "OBJSD");
        }

        /// <summary>
        /// Formatting with en-US makes 12.5 go out as "OBJS 12.5" and not "OBJS 12,5", which a
        /// comma-decimal current culture would produce.
        /// </summary>
        private void SetObjectiveChangeSpeed(double objs)
        {
            try
            {
                _ObjChangeSpeed = objs;
                m_Connection.SendLine("OBJS " + objs.ToString(new System.Globalization.CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same order as the other setters: _ObjectiveChangeSlowSpeed is set, then "OBJSS" is sent
        /// with an en-US number.
        /// </summary>
        private void SetObjectiveChangeSlowSpeed(double speed)
        {
            try
            {
                _ObjectiveChangeSlowSpeed = speed;
                m_Connection.SendLine("OBJSS " + speed.ToString(new System.Globalization.CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The distance is an int, so en-US formatting gives plain digits with an optional minus
        /// sign; 250 is sent as "OBJSD 250".
        /// </summary>
        private void SetObjectiveChangeSlowDistance(int distance)
        {
            try
            {
                _ObjectiveChangeSlowDistance = distance;
                m_Connection.SendLine("OBJSD " + distance.ToString(new System.Globalization.CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }



        /// <summary>
        /// Calls FindCondensor first on every call, so the branch uses the current lookup result.
        /// With no condensor card, this card queries "OBJF" itself. Otherwise the value is copied
        /// from the condensor card's ObjectiveFollow property and this card sends no query.
        /// </summary>
        private void UpdateObjectiveFollow()
        {
            try
            {
                FindCondensor();
                if (_CondensorCard == null)
                    _ObjectiveFollow = m_Connection.SendLineGetBoolean("OBJF");
                else
                    _ObjectiveFollow = _CondensorCard.ObjectiveFollow;
            }
            catch (TimeoutException)
            {
                // Timeouts from either path are counted under this method's name; parse errors
                // from the OBJF read count as format errors, and _ObjectiveFollow keeps its old
                // value.
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                return;
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// _ObjectiveFollow is set before the branch in both paths. When a condensor card exists,
        /// the value is written into that card's ObjectiveFollow property and this card sends no
        /// OBJF command.
        /// </summary>
        private void SetObjectiveFollow(bool objf)
        {
            try
            {
                FindCondensor();
                _ObjectiveFollow = objf;
                if (_CondensorCard == null)
                {
                    if (_ObjectiveFollow)
                        m_Connection.SendLine("OBJF 1");
                    else
                        m_Connection.SendLine("OBJF 0");
                }
                else
                    _CondensorCard.ObjectiveFollow = _ObjectiveFollow;
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// Without a condensor card, reads the "OBJ" reply as text and converts it with
        /// Convert.ToByte: "2" becomes 2, "300" raises OverflowException and "x" raises
        /// FormatException. Both failures are counted as format errors and leave _Obj unchanged.
        /// The Objective and FrontObjective change notifications are raised only on this direct
        /// path; the condensor path copies that card's Objective, cast to byte, and raises none.
        /// </summary>
        public void UpdateObjective()
        {
            try
            {
                FindCondensor();
                if (_CondensorCard == null)
                {
                    // Convert.ToByte on a null string returns 0, so a null reply would set the
                    // objective to 0 and not count an error.
                    _Obj = Convert.ToByte(m_Connection.SendLineGetLineVolitile("OBJ"));
                    NotifyPropertyChanged("Objective");
                    NotifyPropertyChanged("FrontObjective");
                }
                else
                    _Obj = (byte)_CondensorCard.Objective;
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                return;
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Acts only when Type equals 112; for any other Type the call changes neither the cache
        /// nor the device. Unlike UpdateObjective, it never goes through a condensor card.
        /// </summary>
        public void SetObjective(byte obj)
        {
            try
            {
                if (Type == 112)
                {
                    _Obj = obj;
                    m_Connection.SendLine("OBJ " + _Obj.ToString(new System.Globalization.CultureInfo("en-US")));
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// OBJLIFT is read only through the Update helper.
        /// </summary>
        private void UpdateObjectiveLift()
        {
            Update(ref this._ObjLift, "OBJLIFT");
        }

        /// <summary>
        /// Sets _ObjLift, then sends "OBJLIFT" with the value in en-US format.
        /// </summary>
        private void SetObjectiveLift(double objl1)
        {
            try
            {
                _ObjLift = objl1;
                m_Connection.SendLine("OBJLIFT " + objl1.ToString(new System.Globalization.CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// OBJDISP is read through the Update helper; CommitCalibrateObjective also writes this
        /// same cache.
        /// </summary>
        private void UpdateObjectiveDisp()
        {
            Update(ref this._ObjDisp, "OBJDISP");
        }

        /// <summary>
        /// Sets _ObjDisp, then sends "OBJDISP" with an en-US number.
        /// </summary>
        private void SetObjectiveDisp(double objl2)
        {
            try
            {
                _ObjDisp = objl2;
                m_Connection.SendLine("OBJDISP " + objl2.ToString(new System.Globalization.CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Sends "OBJU" with the given byte and touches no cache, so Objective reflects the move
        /// only after UpdateObjective reads it again.
        /// </summary>
        public void ObjectiveUp(byte obj)
        {
            try
            {
                m_Connection.SendLine("OBJU " + obj.ToString(new System.Globalization.CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Counterpart of ObjectiveUp using "OBJD"; it also leaves _Obj as it was.
        /// </summary>
        public void ObjectiveDown(byte obj)
        {
            try
            {
                m_Connection.SendLine("OBJD " + obj.ToString(new System.Globalization.CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The description text is read only through the Update helper.
        /// </summary>
        private void UpdateObj1Desc()
        {
            Update(ref this._Obj1Desc, "OBJ1DESC");
        }

        /// <summary>
        /// Removes every character outside U+0000 to U+007F, then accepts the text only if at most
        /// 10 characters remain and Split() gives at most 6 pieces. Rejected text is dropped
        /// without notice: nothing is cached or sent. For example, "Plan 40x" (8 characters, 2
        /// pieces) is accepted, while "Plan Apo 40x" (12 characters) is rejected. A null desc makes
        /// Regex.Replace throw ArgumentNullException, which is not caught here.
        /// </summary>
        private void SetObj1Desc(string desc)
        {
            try
            {
                //Regular expression to match non-ascii characters
                desc = Regex.Replace(desc, @"[^\u0000-\u007F]", "");
                // Split() with no arguments splits at each whitespace character and keeps empty
                // pieces. Six spaces therefore give 7 pieces and are rejected, even though they
                // are only 6 characters long.
                if ((desc.Split().Count() <= 6) && (desc.Count() <= 10))
                {
                    _Obj1Desc = desc;
                    // The text is appended after "OBJ1DESC " with no quoting, so any spaces inside
                    // it go out as they are.
                    m_Connection.SendLine("OBJ1DESC " + _Obj1Desc.ToString());
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Second description, read through the Update helper with "OBJ2DESC".
        /// </summary>
        private void UpdateObj2Desc()
        {
            Update(ref this._Obj2Desc, "OBJ2DESC");
        }

        /// <summary>
        /// Applies the same ASCII filter and the same 10-character, 6-piece limits as SetObj1Desc,
        /// but writes _Obj2Desc and sends "OBJ2DESC".
        /// </summary>
        private void SetObj2Desc(string desc)
        {
            try
            {
                desc = Regex.Replace(desc, @"[^\u0000-\u007F]", "");
                if ((desc.Split().Count() <= 6) && (desc.Count() <= 10))
                {
                    _Obj2Desc = desc;
                    m_Connection.SendLine("OBJ2DESC " + _Obj2Desc.ToString());
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// In the FCAL commands, the number after FCAL selects the step: 1 has no arguments, 2 to 4
        /// each carry a point, 5 carries an id and 6 carries a start point. Of these methods, only
        /// the one sending 5 refreshes any cache.
        /// </summary>
        public void SetFollowOffset()
        {
            try
            {
                m_Connection.SendLine("FCAL 1");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Each coordinate of pos goes through MicronsToRaw before being written, so the device
        /// receives three raw values for X, Y and Z, separated by single spaces.
        /// </summary>
        public void SetFollowPoint1(Position pos)
        {
            try
            {
                m_Connection.SendLine("FCAL 2 " + MicronsToRaw(pos.X).ToString() + " " + MicronsToRaw(pos.Y).ToString() + " " + MicronsToRaw(pos.Z).ToString());
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Same point format as SetFollowPoint1, under subcommand 3.
        /// </summary>
        public void SetFollowPoint2(Position pos)
        {
            try
            {
                m_Connection.SendLine("FCAL 3 " + MicronsToRaw(pos.X).ToString() + " " + MicronsToRaw(pos.Y).ToString() + " " + MicronsToRaw(pos.Z).ToString());
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Same point format again, under subcommand 4.
        /// </summary>
        public void SetFollowPoint3(Position pos)
        {
            try
            {
                m_Connection.SendLine("FCAL 4 " + MicronsToRaw(pos.X).ToString() + " " + MicronsToRaw(pos.Y).ToString() + " " + MicronsToRaw(pos.Z).ToString());
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// After "FCAL 5" with the id is sent, UpdateFollowABCD runs right away, so _FollowMatrix
        /// and _FollowInvMatrix match what the device now reports. If the send times out, that read
        /// is skipped.
        /// </summary>
        private void SetFollowIDCalc(byte id)
        {
            try
            {
                m_Connection.SendLine("FCAL 5 " + id.ToString());
                UpdateFollowABCD();
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Sends the start point as subcommand 6, in the same three-value raw format as the
        /// calibration points.
        /// </summary>
        private void SetFollowStart(Position pos)
        {
            try
            {
                m_Connection.SendLine("FCAL 6 " + MicronsToRaw(pos.X).ToString() + " " + MicronsToRaw(pos.Y).ToString() + " " + MicronsToRaw(pos.Z).ToString());
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Splits the "ABCD" reply on whitespace and needs at least four tokens; the first four are
        /// parsed with en-US rules into A, B, C and D, and any extra tokens are ignored. For
        /// example, "1.5 0 0 2" gives A=1.5, B=0, C=0, D=2. With fewer tokens the matrix fields
        /// stay as they were, but _FollowInvMatrix is still reassigned from the Inverse of the
        /// current matrix.
        /// </summary>
        private void UpdateFollowABCD()
        {
            try
            {
                string[] tokens = m_Connection.SendLineGetLine("ABCD").Split();
                if (tokens.Count() >= 4)
                {
                    // The fields are assigned one at a time. If, for example, tokens[2] fails to
                    // parse, A and B already hold the new values, C and D keep the old ones, and
                    // the inverse is not refreshed.
                    _FollowMatrix.A = Convert.ToDouble(tokens[0], new System.Globalization.CultureInfo("en-US"));
                    _FollowMatrix.B = Convert.ToDouble(tokens[1], new System.Globalization.CultureInfo("en-US"));
                    _FollowMatrix.C = Convert.ToDouble(tokens[2], new System.Globalization.CultureInfo("en-US"));
                    _FollowMatrix.D = Convert.ToDouble(tokens[3], new System.Globalization.CultureInfo("en-US"));
                }
                _FollowInvMatrix = _FollowMatrix.Inverse;
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                return;
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// The TTL methods numbered 1 to 3 work on _TTL[0] to _TTL[2] and on channels 0 to 2 in the
        /// commands, so UpdateTTL1On sends "TTLON 0".
        /// </summary>
        private void UpdateTTL1On()
        {
            try
            {
                _TTL[0].On = m_Connection.SendLineGetBoolean("TTLON 0");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                return;
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Sets _TTL[0].On first, then sends "TTLON 0 1" or "TTLON 0 0".
        /// </summary>
        private void SetTTL1On(bool on)
        {
            try
            {
                _TTL[0].On = on;
                if (on)
                    m_Connection.SendLine("TTLON 0 1");
                else
                    m_Connection.SendLine("TTLON 0 0");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same read as UpdateTTL1On, for _TTL[1] and "TTLON 1".
        /// </summary>
        private void UpdateTTL2On()
        {
            try
            {
                _TTL[1].On = m_Connection.SendLineGetBoolean("TTLON 1");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                return;
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Same write as SetTTL1On, for channel 1.
        /// </summary>
        private void SetTTL2On(bool on)
        {
            try
            {
                _TTL[1].On = on;
                if (on)
                    m_Connection.SendLine("TTLON 1 1");
                else
                    m_Connection.SendLine("TTLON 1 0");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same read as UpdateTTL1On, for _TTL[2] and "TTLON 2".
        /// </summary>
        private void UpdateTTL3On()
        {
            try
            {
                _TTL[2].On = m_Connection.SendLineGetBoolean("TTLON 2");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                return;
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Same write as SetTTL1On, for channel 2.
        /// </summary>
        private void SetTTL3On(bool on)
        {
            try
            {
                _TTL[2].On = on;
                if (on)
                    m_Connection.SendLine("TTLON 2 1");
                else
                    m_Connection.SendLine("TTLON 2 0");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The reply is compared exactly and case-sensitively: "I" sets Input to true and "O" sets
        /// it to false. Any other reply, such as "i" or text with extra spaces, leaves Input
        /// unchanged and counts no error.
        /// </summary>
        private void UpdateTTL1Input()
        {
            try
            {
                string response = m_Connection.SendLineGetLine("TTL 0");
                if (response.Equals("I"))
                    _TTL[0].Input = true;
                else if (response.Equals("O"))
                    _TTL[0].Input = false;
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                return;
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }
        /// <summary>
        /// Sends "I" when input is true and "O" otherwise, after setting the cache.
        /// </summary>
        private void SetTTL1Input(bool input)
        {
            try
            {
                _TTL[0].Input = input;
                if (input == true)
                    m_Connection.SendLine("TTL 0 I");
                else
                    m_Connection.SendLine("TTL 0 O");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same I/O decoding as UpdateTTL1Input, for _TTL[1].
        /// </summary>
        private void UpdateTTL2Input()
        {
            try
            {
                string response = m_Connection.SendLineGetLine("TTL 1");
                if (response.Equals("I"))
                    _TTL[1].Input = true;
                else if (response.Equals("O"))
                    _TTL[1].Input = false;
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                return;
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }
        /// <summary>
        /// Same as SetTTL1Input, for channel 1.
        /// </summary>
        private void SetTTL2Input(bool input)
        {
            try
            {
                _TTL[1].Input = input;
                if (input == true)
                    m_Connection.SendLine("TTL 1 I");
                else
                    m_Connection.SendLine("TTL 1 O");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same I/O decoding, for _TTL[2].
        /// </summary>
        private void UpdateTTL3Input()
        {
            try
            {
                string response = m_Connection.SendLineGetLine("TTL 2");
                if (response.Equals("I"))
                    _TTL[2].Input = true;
                else if (response.Equals("O"))
                    _TTL[2].Input = false;
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                return;
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }
        /// <summary>
        /// Same as SetTTL1Input, for channel 2.
        /// </summary>
        private void SetTTL3Input(bool input)
        {
            try
            {
                _TTL[2].Input = input;
                if (input == true)
                    m_Connection.SendLine("TTL 2 I");
                else
                    m_Connection.SendLine("TTL 2 O");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// Maps the replies "R", "F" and "B" to Rising, Falling and Both. Any other reply leaves
        /// InEdge unchanged and counts no error.
        /// </summary>
        private void UpdateTTL1InEdge()
        {
            try
            {
                string response = m_Connection.SendLineGetLine("TTLINE 0");
                if (response.Equals("R"))
                    _TTL[0].InEdge = EdgeMode.Rising;
                else if (response.Equals("F"))
                    _TTL[0].InEdge = EdgeMode.Falling;
                else if (response.Equals("B"))
                    _TTL[0].InEdge = EdgeMode.Both;
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                return;
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }
        /// <summary>
        /// The cache takes input whatever its value, but a command is sent only for Rising, Falling
        /// or Both; a value outside these three would be cached without any command.
        /// </summary>
        private void SetTTL1InEdge(EdgeMode input)
        {
            try
            {
                _TTL[0].InEdge = input;
                if (input == EdgeMode.Rising)
                    m_Connection.SendLine("TTLINE 0 R");
                else if (input == EdgeMode.Falling)
                    m_Connection.SendLine("TTLINE 0 F");
                else if (input == EdgeMode.Both)
                    m_Connection.SendLine("TTLINE 0 B");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same R/F/B decoding as UpdateTTL1InEdge, for _TTL[1].
        /// </summary>
        private void UpdateTTL2InEdge()
        {
            try
            {
                string response = m_Connection.SendLineGetLine("TTLINE 1");
                if (response.Equals("R"))
                    _TTL[1].InEdge = EdgeMode.Rising;
                else if (response.Equals("F"))
                    _TTL[1].InEdge = EdgeMode.Falling;
                else if (response.Equals("B"))
                    _TTL[1].InEdge = EdgeMode.Both;
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                return;
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }
        /// <summary>
        /// Same as SetTTL1InEdge, for channel 1.
        /// </summary>
        private void SetTTL2InEdge(EdgeMode input)
        {
            try
            {
                _TTL[1].InEdge = input;
                if (input == EdgeMode.Rising)
                    m_Connection.SendLine("TTLINE 1 R");
                else if (input == EdgeMode.Falling)
                    m_Connection.SendLine("TTLINE 1 F");
                else if (input == EdgeMode.Both)
                    m_Connection.SendLine("TTLINE 1 B");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same R/F/B decoding, for _TTL[2].
        /// </summary>
        private void UpdateTTL3InEdge()
        {
            try
            {
                string response = m_Connection.SendLineGetLine("TTLINE 2");
                if (response.Equals("R"))
                    _TTL[2].InEdge = EdgeMode.Rising;
                else if (response.Equals("F"))
                    _TTL[2].InEdge = EdgeMode.Falling;
                else if (response.Equals("B"))
                    _TTL[2].InEdge = EdgeMode.Both;
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                return;
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Same as SetTTL1InEdge, for channel 2.
        /// </summary>
        private void SetTTL3InEdge(EdgeMode input)
        {
            try
            {
                _TTL[2].InEdge = input;
                if (input == EdgeMode.Rising)
                    m_Connection.SendLine("TTLINE 2 R");
                else if (input == EdgeMode.Falling)
                    m_Connection.SendLine("TTLINE 2 F");
                else if (input == EdgeMode.Both)
                    m_Connection.SendLine("TTLINE 2 B");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// The reply is stored as it is, as a string with no parsing, so only timeouts are handled.
        /// </summary>
        private void UpdateTTL1InFunction()
        {
            try
            {
                _TTL[0].InFunction = m_Connection.SendLineGetLine("TTLINF 0");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The function text is appended after "TTLINF 0 " without any check. A null function gives
        /// just "TTLINF 0 ", because string concatenation treats null as empty.
        /// </summary>
        private void SetTTL1InFunction(string function)
        {
            try
            {
                _TTL[0].InFunction = function;
                m_Connection.SendLine("TTLINF 0 " + function);
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same raw string read as UpdateTTL1InFunction, for channel 1.
        /// </summary>
        private void UpdateTTL2InFunction()
        {
            try
            {
                _TTL[1].InFunction = m_Connection.SendLineGetLine("TTLINF 1");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same unchecked write as SetTTL1InFunction, for channel 1.
        /// </summary>
        private void SetTTL2InFunction(string function)
        {
            try
            {
                _TTL[1].InFunction = function;
                m_Connection.SendLine("TTLINF 1 " + function);
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same raw string read, for channel 2.
        /// </summary>
        private void UpdateTTL3InFunction()
        {
            try
            {
                _TTL[2].InFunction = m_Connection.SendLineGetLine("TTLINF 2");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same unchecked write, for channel 2.
        /// </summary>
        private void SetTTL3InFunction(string function)
        {
            try
            {
                _TTL[2].InFunction = function;
                m_Connection.SendLine("TTLINF 2 " + function);
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// Output edges are decoded only from "R" and "F". A "B" reply, or anything else, leaves
        /// OutEdge unchanged; only timeouts are caught.
        /// </summary>
        private void UpdateTTL1OutEdge()
        {
            try
            {
                string response = m_Connection.SendLineGetLine("TTLOUTE 0");
                if (response.Equals("R"))
                    _TTL[0].OutEdge = EdgeMode.Rising;
                else if (response.Equals("F"))
                    _TTL[0].OutEdge = EdgeMode.Falling;
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Only Rising and Falling produce a command. Both, or any other EdgeMode, is stored in
        /// _TTL[0].OutEdge but nothing is sent.
        /// </summary>
        private void SetTTL1OutEdge(EdgeMode outedge)
        {
            try
            {
                _TTL[0].OutEdge = outedge;
                if (outedge == EdgeMode.Rising)
                    m_Connection.SendLine("TTLOUTE 0 R");
                else if (outedge == EdgeMode.Falling)
                    m_Connection.SendLine("TTLOUTE 0 F");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// Same R/F decoding as UpdateTTL1OutEdge, for _TTL[1].
        /// </summary>
        private void UpdateTTL2OutEdge()
        {
            try
            {
                string response = m_Connection.SendLineGetLine("TTLOUTE 1");
                if (response.Equals("R"))
                    _TTL[1].OutEdge = EdgeMode.Rising;
                else if (response.Equals("F"))
                    _TTL[1].OutEdge = EdgeMode.Falling;
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Same as SetTTL1OutEdge, for channel 1: values other than Rising or Falling are cached
        /// but not sent.
        /// </summary>
        private void SetTTL2OutEdge(EdgeMode outedge)
        {
            try
            {
                _TTL[1].OutEdge = outedge;
                if (outedge == EdgeMode.Rising)
                    m_Connection.SendLine("TTLOUTE 1 R");
                else if (outedge == EdgeMode.Falling)
                    m_Connection.SendLine("TTLOUTE 1 F");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }



        /// <summary>
        /// Same R/F decoding, for _TTL[2].
        /// </summary>
        private void UpdateTTL3OutEdge()
        {
            try
            {
                string response = m_Connection.SendLineGetLine("TTLOUTE 2");
                if (response.Equals("R"))
                    _TTL[2].OutEdge = EdgeMode.Rising;
                else if (response.Equals("F"))
                    _TTL[2].OutEdge = EdgeMode.Falling;
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Same as SetTTL1OutEdge, for channel 2.
        /// </summary>
        private void SetTTL3OutEdge(EdgeMode outedge)
        {
            try
            {
                _TTL[2].OutEdge = outedge;
                if (outedge == EdgeMode.Rising)
                    m_Connection.SendLine("TTLOUTE 2 R");
                else if (outedge == EdgeMode.Falling)
                    m_Connection.SendLine("TTLOUTE 2 F");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the value as a UInt32, then narrows it with Convert.ToUInt16, which throws
        /// OverflowException above 65535. A reply of 70000 is counted as a format error and
        /// OutFunction stays the same, while 1200 is stored as 1200.
        /// </summary>
        private void UpdateTTL1OutFunction()
        {
            try
            {
                _TTL[0].OutFunction = Convert.ToUInt16(m_Connection.SendLineGetUInt32("TTLOUTF 0"));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }
        /// <summary>
        /// Sends "TTLOUTF 0" followed by the value as plain en-US digits, after updating the cache.
        /// </summary>
        private void SetTTL1OutFunction(UInt16 function)
        {
            try
            {
                _TTL[0].OutFunction = function;
                m_Connection.SendLine("TTLOUTF 0 " + function.ToString(new System.Globalization.CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Same UInt32-to-UInt16 narrowing as UpdateTTL1OutFunction, for _TTL[1].
        /// </summary>
        private void UpdateTTL2OutFunction()
        {
            try
            {
                _TTL[1].OutFunction = Convert.ToUInt16(m_Connection.SendLineGetUInt32("TTLOUTF 1"));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }
        /// <summary>
        /// Same as SetTTL1OutFunction, for channel 1.
        /// </summary>
        private void SetTTL2OutFunction(UInt16 function)
        {
            try
            {
                _TTL[1].OutFunction = function;
                m_Connection.SendLine("TTLOUTF 1 " + function.ToString(new System.Globalization.CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same narrowing, for _TTL[2].
        /// </summary>
        private void UpdateTTL3OutFunction()
        {
            try
            {
                _TTL[2].OutFunction = Convert.ToUInt16(m_Connection.SendLineGetUInt32("TTLOUTF 2"));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }
        /// <summary>
        /// Same as SetTTL1OutFunction, for channel 2.
        /// </summary>
        private void SetTTL3OutFunction(UInt16 function)
        {
            try
            {
                _TTL[2].OutFunction = function;
                m_Connection.SendLine("TTLOUTF 2 " + function.ToString(new System.Globalization.CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// OutTime uses the same UInt32-to-UInt16 narrowing, so a reply above 65535 counts as a
        /// format error and leaves OutTime unchanged.
        /// </summary>
        private void UpdateTTL1OutTime()
        {
            try
            {
                _TTL[0].OutTime = Convert.ToUInt16(m_Connection.SendLineGetUInt32("TTLOUTT 0"));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }
        /// <summary>
        /// Sets _TTL[0].OutTime, then sends "TTLOUTT 0" with the value in en-US digits.
        /// </summary>
        private void SetTTL1OutTime(UInt16 time)
        {
            try
            {
                _TTL[0].OutTime = time;
                m_Connection.SendLine("TTLOUTT 0 " + time.ToString(new System.Globalization.CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Same narrowing and error counting as UpdateTTL1OutTime, for _TTL[1] and "TTLOUTT 1".
        /// </summary>
        private void UpdateTTL2OutTime()
        {
            try
            {
                _TTL[1].OutTime = Convert.ToUInt16(m_Connection.SendLineGetUInt32("TTLOUTT 1"));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }


        #endregion


    }
}
