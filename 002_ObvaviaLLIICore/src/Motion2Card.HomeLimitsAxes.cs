/*
 * Partial Motion2Card code that keeps local copies of controller settings in sync with the device
 * by exchanging text commands over m_Connection. Each Set method stores the new value in its
 * backing field and sends a command with numbers formatted in en-US culture. Each Update method
 * either goes through the shared Update helper or sends a query itself and parses the
 * whitespace-separated reply into fields or the _Axes entries. Timeouts are counted through
 * TimeOutIncrement with the calling method's name, and parse failures through
 * FormatErrorIncrement, so none of these exceptions reach the caller. Setters with a range check
 * send nothing when the value is outside it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Obvavia.LLII_Core
{
    public partial class Motion2Card : Card, IComparable, IMotionCard
    {
        #region Methods

        #region Property Update Methods

        /// <summary>
        /// Accepts only 10 to 10000 inclusive. For example, 5 or 20000 is dropped: _JTop keeps its
        /// old value and no JTOP command is sent.
        /// </summary>
        private void SetJTopSpeed(double top)
        {
            try
            {
                if (top >= 10 && top <= 10000)
                {
                    _JTop = top;
                    // Formatting with en-US keeps a decimal point in the command. Under a culture
                    // such as de-DE, 12.5 would otherwise be written as "12,5".
                    m_Connection.SendLine("JTOP " + _JTop.ToString(new CultureInfo("en-US")));
                }
            }
            catch (TimeoutException e)
            {
                // The timeout is swallowed here and counted under this method's name, found by
                // reflection. _JTop has already been assigned, so after a timeout the local value
                // can differ from what the device holds.
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the Z-axis variant of the JTOP setting into _JTopZ through the shared Update
        /// helper.
        /// </summary>
        private void UpdateJTopSpeedZ()
        {
            Update(ref _JTopZ, "JTOPZ");
        }

        /// <summary>
        /// Uses the same 10 to 10000 inclusive window as SetJTopSpeed, but stores the value in
        /// _JTopZ and sends the JTOPZ command.
        /// </summary>
        private void SetJTopSpeedZ(double top)
        {
            try
            {
                if (top >= 10 && top <= 10000)
                {
                    _JTopZ = top;
                    m_Connection.SendLine("JTOPZ " + _JTopZ.ToString(new CultureInfo("en-US")));
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Unlike the two-argument calls above, this passes the name "PPLXLocked" as a third
        /// argument, the same name SetPPLEnableX raises.
        /// </summary>
        private void UpdatePPLEnableX()
        {
            Update(ref _PPL_Enable_X, "VJENABLE X", "PPLXLocked");
        }

        /// <summary>
        /// Sends the flag as a trailing 1 or 0, then raises PPLXLocked. If SendLine times out, the
        /// notification is skipped but the field already holds the new value.
        /// </summary>
        private void SetPPLEnableX(bool ex)
        {
            try
            {
                _PPL_Enable_X = ex;
                if (_PPL_Enable_X)
                {
                    m_Connection.SendLine("VJENABLE X 1");
                }
                else
                {
                    m_Connection.SendLine("VJENABLE X 0");
                }

                NotifyPropertyChanged("PPLXLocked");
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Y counterpart of UpdatePPLEnableX. It reads VJENABLE Y with the name PPLYLocked.
        /// </summary>
        private void UpdatePPLEnableY()
        {
            Update(ref _PPL_Enable_Y, "VJENABLE Y", "PPLYLocked");
        }

        /// <summary>
        /// Same order as SetPPLEnableX for the Y axis: assign, send 1 or 0, then notify PPLYLocked.
        /// </summary>
        private void SetPPLEnableY(bool ey)
        {
            try
            {
                _PPL_Enable_Y = ey;
                if (_PPL_Enable_Y)
                {
                    m_Connection.SendLine("VJENABLE Y 1");
                }
                else
                {
                    m_Connection.SendLine("VJENABLE Y 0");
                }

                NotifyPropertyChanged("PPLYLocked");
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Z counterpart of UpdatePPLEnableX. It reads VJENABLE Z with the name PPLZLocked.
        /// </summary>
        private void UpdatePPLEnableZ()
        {
            Update(ref _PPL_Enable_Z, "VJENABLE Z", "PPLZLocked");
        }

        /// <summary>
        /// Same order as SetPPLEnableX for the Z axis. The PPLZLocked notification runs only if
        /// SendLine returns.
        /// </summary>
        private void SetPPLEnableZ(bool ez)
        {
            try
            {
                _PPL_Enable_Z = ez;
                if (_PPL_Enable_Z)
                {
                    m_Connection.SendLine("VJENABLE Z 1");
                }
                else
                {
                    m_Connection.SendLine("VJENABLE Z 0");
                }

                NotifyPropertyChanged("PPLZLocked");
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Public so callers outside the class can refresh the fixed home-in flag on demand. It
        /// reads INSET with no "?", unlike UpdateHomeInPos.
        /// </summary>
        public void UpdateFixedHomeIn()
        {
            Update(ref _FixedHomeIn, "INSET");
        }

        /// <summary>
        /// INSET takes several argument forms in this file: 0 or 1 here, 2 in
        /// SetFixedHomeInNoPosSet, and three coordinates in SetHomeInPosSet.
        /// </summary>
        private void SetFixedHomeIn(bool homein)
        {
            try
            {
                _FixedHomeIn = homein;
                if (_FixedHomeIn)
                {
                    m_Connection.SendLine("INSET 1");
                }
                else
                {
                    m_Connection.SendLine("INSET 0");
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Turns the fixed home-in flag on with the INSET 2 form. It leaves _HomeIn untouched,
        /// whereas SetHomeInPosSet also supplies a position.
        /// </summary>
        private void SetFixedHomeInNoPosSet()
        {
            try
            {
                _FixedHomeIn = true;
                m_Connection.SendLine("INSET 2");
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Sets _FixedHomeIn as well as _HomeIn, so giving a position also counts as turning the
        /// fixed home-in on locally.
        /// </summary>
        private void SetHomeInPosSet(double x, double y, double z)
        {
            try
            {
                _FixedHomeIn = true;
                // Position is a value type, which UpdateOffset's field-by-field assignment of an
                // unassigned local shows, so _HomeIn receives a copy.
                Position p = new Position {X = x, Y = y, Z = z};
                _HomeIn = p;
                // Coordinates are separated by tabs. For example, (1.5, 2, -3) is sent as "INSET
                // 1.5\t2\t-3".
                m_Connection.SendLine("INSET " + _HomeIn.X.ToString(new CultureInfo("en-US")) + "\t" +
                                                _HomeIn.Y.ToString(new CultureInfo("en-US")) + "\t" +
                                                _HomeIn.Z.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        private void UpdateHomeInPos()
        {
            try
            {
                string[] str = m_Connection.SendLineGetLine("INSET ?").Split(null as char[]);
                // Replies with fewer than three tokens leave _HomeIn unchanged without counting an
                // error. Tokens after the third are ignored, so "1 2 3 4" still sets (1, 2, 3).
                if (str.Count() >= 3)
                {
                    // All three conversions finish before _HomeIn is replaced. If Z fails to
                    // parse, the old position is kept whole rather than half updated.
                    Position pos = new Position()
                    {
                        X = Convert.ToDouble(str[0], new CultureInfo("en-US")),
                        Y = Convert.ToDouble(str[1], new CultureInfo("en-US")),
                        Z = Convert.ToDouble(str[2], new CultureInfo("en-US"))
                    };
                    _HomeIn = pos;
                }
                
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException e)
            {
                // A malformed number is counted rather than thrown, and _HomeIn keeps its previous
                // value.
                FormatErrorIncrement();
            }
            catch (OverflowException e)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Mirrors UpdateHomeInPos, but for the home-out position: it queries "SET ?" and fills
        /// _HomeOut.
        /// </summary>
        private void UpdateHomeOutPos()
        {
            try
            {
                // Whitespace-split reply, parsed in en-US, so a reply such as "10.25 0 5" gives X
                // = 10.25.
                string[] str = m_Connection.SendLineGetLine("SET ?").Split(null as char[]);
                // Fewer than three tokens leaves _HomeOut unchanged, and extra tokens are ignored.
                if (str.Count() >= 3)
                {
                    Position pos = new Position()
                    {
                        X = Convert.ToDouble(str[0], new CultureInfo("en-US")),
                        Y = Convert.ToDouble(str[1], new CultureInfo("en-US")),
                        Z = Convert.ToDouble(str[2], new CultureInfo("en-US"))
                    };
                    _HomeOut = pos;
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException e)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException e)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Stores a copy in _HomeOut, then sends the three coordinates as tab-separated values
        /// after SET. Unlike SetHomeInPosSet, it changes no flag.
        /// </summary>
        private void SetHomeOutPosSet(double x, double y, double z)
        {
            try
            {
                Position p = new Position {X = x, Y = y, Z = z};
                _HomeOut = p;
                m_Connection.SendLine("SET "+_HomeOut.X.ToString(new CultureInfo("en-US")) + "\t" +
                                                _HomeOut.Y.ToString(new CultureInfo("en-US")) + "\t" +
                                                _HomeOut.Z.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Queries OFFSET with no argument, then parses the reply the same way as the home
        /// positions.
        /// </summary>
        private void UpdateOffset()
        {
            try
            {
                
                // Tokens come from splitting on any whitespace. A reply like "0.5 -1 2" becomes
                // three tokens.
                String[] str = m_Connection.SendLineGetLine("OFFSET").Split(null as char[]);
                if (str.Count() >= 3)
                {
                    // The local is declared without an initializer and filled one field at a time.
                    // This compiles only because Position is a struct, and the copy into _Offset
                    // happens after all three parses succeed.
                    Position pos;
                    pos.X = Convert.ToDouble(str[0], new CultureInfo("en-US"));
                    pos.Y = Convert.ToDouble(str[1], new CultureInfo("en-US"));
                    pos.Z = Convert.ToDouble(str[2], new CultureInfo("en-US"));
                    _Offset = pos;
                    
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException e)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException e)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Replaces the cached offset and sends the three values tab-separated after OFFSET.
        /// </summary>
        private void SetOffset(double x, double y, double z)
        {
            try
            {
                Position p = new Position {X = x, Y = y, Z = z};
                _Offset = p;
                m_Connection.SendLine("OFFSET "+_Offset.X.ToString(new CultureInfo("en-US")) + "\t" +
                                                _Offset.Y.ToString(new CultureInfo("en-US")) + "\t" +
                                                _Offset.Z.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the angle through the shared helper, with "ApproachAngle" passed as the extra name
        /// argument.
        /// </summary>
        private void UpdateAngle()
        {
            Update(ref _Angle, "ANGLE", "ApproachAngle");
        }

        /// <summary>
        /// A manual angle ends automatic-angle mode locally: _UsingAutoAngle is cleared, but only
        /// once SendLine has returned.
        /// </summary>
        private void SetAngle(double angle)
        {
            try
            {
                _Angle = angle;
                m_Connection.SendLine("ANGLE " + _Angle.ToString(new CultureInfo("en-US")));
                _UsingAutoAngle = false;
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The order here differs from most setters: the command goes out first, and the flag and
        /// notification change only after SendLine returns, so a timeout leaves _UsingAutoAngle as
        /// it was.
        /// </summary>
        public void SetAutoAngle()
        {
            try
            {
                m_Connection.SendLine("ANGLE A");
                _UsingAutoAngle = true;
                NotifyPropertyChanged("AutoAngle");
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Queries "ANGLE A ?" and stores the reply as the _UsingAutoAngle flag.
        /// </summary>
        private void UpdateAutoAngle()
        {
            Update(ref _UsingAutoAngle, "ANGLE A ?");
        }

        /// <summary>
        /// Sends the calibrate form of ANGLE with no argument. No local field is changed.
        /// </summary>
        public void CalibrateAngle()
        {
            try
            {
                m_Connection.SendLine("ANGLE C");
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Overload that adds an integer argument to the calibrate command, for example "ANGLE C
        /// 45".
        /// </summary>
        public void CalibrateAngle(int angle)
        {
            try
            {
                m_Connection.SendLine("ANGLE C "+angle.ToString());
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the APPROACH flag into _Approach through the shared helper.
        /// </summary>
        private void UpdateApproach()
        {
            Update(ref _Approach, "APPROACH");
        }

        /// <summary>
        /// Reads the "ANGLE S" value into _AngleAdjust through the shared helper.
        /// </summary>
        private void UpdateAngleAdjust()
        {
            Update(ref _AngleAdjust, "ANGLE S");
        }

        /// <summary>
        /// Any ushort is accepted with no range check, then sent as "ANGLE S" plus the value.
        /// </summary>
        private void SetAngleAdjust(ushort angleAd)
        {
            try
            {
                _AngleAdjust = angleAd;
                m_Connection.SendLine("ANGLE S "+_AngleAdjust.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The Approach notification is raised before the command is sent, so listeners see the new
        /// value even if SendLine then times out.
        /// </summary>
        private void SetApproach(bool approach)
        {
            try
            {
                _Approach = approach;
                NotifyPropertyChanged("Approach");
                if (_Approach)
                {
                    m_Connection.SendLine("APPROACH 1");
                }
                else
                {
                    m_Connection.SendLine("APPROACH 0");
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the NEGANGLES flag into _NegAngles.
        /// </summary>
        private void UpdateNegAngles()
        {
            Update(ref _NegAngles, "NEGANGLES");
        }

        /// <summary>
        /// Same pattern as SetApproach: assign, notify "NegAngles", then send NEGANGLES 1 or 0.
        /// </summary>
        private void SetNegAngle(bool negAngle)
        {
            try
            {
                _NegAngles = negAngle;
                NotifyPropertyChanged("NegAngles");
                if(_NegAngles)
                {
                    m_Connection.SendLine("NEGANGLES 1");
                }
                else
                {
                    m_Connection.SendLine("NEGANGLES 0");
                }    
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the XLEFTR flag into _XLR.
        /// </summary>
        private void UpdateXLeftR()
        {
            Update(ref _XLR, "XLEFTR");
        }

        /// <summary>
        /// The notification name is "XLEFTR", matching the command text, and it is raised before
        /// the command goes out.
        /// </summary>
        private void SetXLeftR(bool xleftr)
        {
            try
            {
                _XLR = xleftr;
                NotifyPropertyChanged("XLEFTR");
                if(_XLR)
                {
                    m_Connection.SendLine("XLEFTR 1");
                }
                else
                {
                    m_Connection.SendLine("XLEFTR 0");
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        private void UpdateLimits()
        {
            // The five presence notifications below run after every call, whatever the helper
            // stored in _Limits.
            Update(ref _Limits, "LIMITS");
            // Protect against the possibility of an entire packet drop,
            // Which makes us not receive the update for the limit switches
            // at all.
            NotifyPropertyChanged("XPresent");
            NotifyPropertyChanged("YPresent");
            NotifyPropertyChanged("ZPresent");
            NotifyPropertyChanged("APresent");
            NotifyPropertyChanged("AnyPresent");
        }

        /// <summary>
        /// Reads the LOWL value into _Lowl.
        /// </summary>
        private void UpdateLowL()
        {
            Update(ref _Lowl, "LOWL");
        }

        /// <summary>
        /// ushort is never negative, so the only check is the upper bound. For example, 20000 is
        /// sent, while 20001 is dropped without a command.
        /// </summary>
        private void SetLowl(ushort lowl)
        {
            try
            {
                if (lowl <= 20000)
                {
                    _Lowl = lowl;
                    m_Connection.SendLine("LOWL "+_Lowl.ToString(new CultureInfo("en-US")));
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the HIGHL value into _Highl.
        /// </summary>
        private void UpdateHighL()
        {
            Update(ref _Highl, "HIGHL");
        }

        /// <summary>
        /// Accepts only 40000 to 60000 inclusive. For example, 39999 or 65535 changes nothing and
        /// sends nothing.
        /// </summary>
        private void SetHighl(ushort highl)
        {
            try
            {
                if (highl >= 40000 && highl <= 60000)
                {
                    _Highl = highl;
                    m_Connection.SendLine("HIGHL "+_Highl.ToString(new CultureInfo("en-US")));
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the INTOL value into _InTolerance.
        /// </summary>
        private void UpdateInTolerance()
        {
            Update(ref _InTolerance, "INTOL");
        }

        /// <summary>
        /// For a ushort only the upper bound can reject, so values 0 to 10000 are stored and sent,
        /// and 10001 upward is dropped.
        /// </summary>
        private void SetInTolerance(ushort intol)
        {
            try
            {
                if (intol >= 0 && intol <= 10000)
                {
                    _InTolerance = intol;
                    m_Connection.SendLine("INTOL "+_InTolerance.ToString(new CultureInfo("en-US")));
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the OUTTOL value into _OutTolerance.
        /// </summary>
        private void UpdateOutTolerance()
        {
            Update(ref _OutTolerance, "OUTTOL");
        }

        /// <summary>
        /// Same 10000 ceiling as SetInTolerance, applied to the out tolerance and the OUTTOL
        /// command.
        /// </summary>
        private void SetOutTolerance(ushort outtol)
        {
            try
            {
                if (outtol >= 0 && outtol <= 10000)
                {
                    _OutTolerance = outtol;
                    m_Connection.SendLine("OUTTOL "+_OutTolerance.ToString(new CultureInfo("en-US")));
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the X limit polarity flag through the shared helper.
        /// </summary>
        private void UpdateLimPolX()
        {
            Update(ref _LimPolX, "LIMPOL X");
        }

        /// <summary>
        /// Stores the X polarity flag and sends LIMPOL X with 1 or 0. No property notification is
        /// raised.
        /// </summary>
        private void SetLimPolX(bool lx)
        {
            try
            {
                _LimPolX = lx;
                if(_LimPolX)
                {
                    m_Connection.SendLine("LIMPOL X 1");
                }
                else
                {
                    m_Connection.SendLine("LIMPOL X 0");
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the Y limit polarity flag.
        /// </summary>
        private void UpdateLimPolY()
        {
            Update(ref _LimPolY, "LIMPOL Y");
        }

        /// <summary>
        /// Y counterpart of SetLimPolX.
        /// </summary>
        private void SetLimPolY(bool ly)
        {
            try
            {
                _LimPolY = ly;
                if(_LimPolY)
                {
                    m_Connection.SendLine("LIMPOL Y 1");
                }
                else
                {
                    m_Connection.SendLine("LIMPOL Y 0");
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the Z limit polarity flag.
        /// </summary>
        private void UpdateLimPolZ()
        {
            Update(ref _LimPolZ, "LIMPOL Z");
        }

        /// <summary>
        /// Z counterpart of SetLimPolX.
        /// </summary>
        private void SetLimPolZ(bool lz)
        {
            try
            {
                _LimPolZ = lz;
                if(_LimPolZ)
                {
                    m_Connection.SendLine("LIMPOL Z 1");
                }
                else
                {
                    m_Connection.SendLine("LIMPOL Z 0");
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        #region Microstage properties

        /// <summary>
        /// Fills RunCurrent and StandbyCurrent on _Axes[0] to _Axes[3]. The indices follow the X,
        /// Y, Z, A order used by the per-axis setters below.
        /// </summary>
        private void UpdateCurrent()
        {
            try
            {
                String[] str = m_Connection.SendLineGetLine("CURRENT ?").Split(null as char[]);
                // Two tokens mean one run/standby pair for all axes. For example, "300 100" gives
                // every axis run 300 and standby 100.
                if(str.Count() == 2)
                {
                    // Both values are parsed before any axis is written, so a bad standby value
                    // leaves all four axes unchanged.
                    ushort rci = Convert.ToUInt16(str[0]);
                    ushort sci = Convert.ToUInt16(str[1]);
                    _Axes[0].RunCurrent = rci;
                    _Axes[0].StandbyCurrent = sci;
                    _Axes[1].RunCurrent = rci;
                    _Axes[1].StandbyCurrent = sci;
                    _Axes[2].RunCurrent = rci;
                    _Axes[2].StandbyCurrent = sci;
                    _Axes[3].RunCurrent = rci;
                    _Axes[3].StandbyCurrent = sci;
                }
                else if (str.Count() == 8)
                {
                    // These assignments parse one at a time. If str[5] is bad, axes 0 and 1 and
                    // axis 2's run current are already updated when the FormatException is
                    // counted.
                    _Axes[0].RunCurrent = Convert.ToUInt16(str[0]);
                    _Axes[0].StandbyCurrent = Convert.ToUInt16(str[1]);
                    _Axes[1].RunCurrent = Convert.ToUInt16(str[2]);
                    _Axes[1].StandbyCurrent = Convert.ToUInt16(str[3]);
                    _Axes[2].RunCurrent = Convert.ToUInt16(str[4]);
                    _Axes[2].StandbyCurrent = Convert.ToUInt16(str[5]);
                    _Axes[3].RunCurrent = Convert.ToUInt16(str[6]);
                    _Axes[3].StandbyCurrent = Convert.ToUInt16(str[7]);
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException e)
            {
                // A non-numeric token, or a value above 65535 (OverflowException), is counted as a
                // format error rather than thrown.
                FormatErrorIncrement();
            }
            catch (OverflowException e)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Sends one space-separated pair, for example "CURRENT 300 100", after updating the cached
        /// currents.
        /// </summary>
        private void SetCurrent(ushort run, ushort standby)
        {
            try
            {
                _Axes[0].RunCurrent = run;
                _Axes[0].StandbyCurrent = standby;
                _Axes[1].RunCurrent = run;
                _Axes[1].StandbyCurrent = standby;
                _Axes[2].RunCurrent = run;
                _Axes[2].StandbyCurrent = standby;
                m_Connection.SendLine("CURRENT "+run.ToString(new CultureInfo("en-US")) + " " + standby.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Per-axis form: changes only _Axes[0] and puts the axis letter before the pair, as in
        /// "CURRENT X 300 100".
        /// </summary>
        private void SetCurrentX(ushort run, ushort standby)
        {
            try
            {
                _Axes[0].RunCurrent = run;
                _Axes[0].StandbyCurrent = standby;
                m_Connection.SendLine("CURRENT X "+run.ToString(new CultureInfo("en-US")) + " " + standby.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Y form of SetCurrentX, acting on _Axes[1].
        /// </summary>
        private void SetCurrentY(ushort run, ushort standby)
        {
            try
            {
                _Axes[1].RunCurrent = run;
                _Axes[1].StandbyCurrent = standby;
                m_Connection.SendLine("CURRENT Y "+run.ToString(new CultureInfo("en-US")) + " " + standby.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Z form of SetCurrentX, acting on _Axes[2].
        /// </summary>
        private void SetCurrentZ(ushort run, ushort standby)
        {
            try
            {
                _Axes[2].RunCurrent = run;
                _Axes[2].StandbyCurrent = standby;
                m_Connection.SendLine("CURRENT Z "+run.ToString(new CultureInfo("en-US")) + " " + standby.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// A form of SetCurrentX, acting on _Axes[3].
        /// </summary>
        private void SetCurrentA(ushort run, ushort standby)
        {
            try
            {
                _Axes[3].RunCurrent = run;
                _Axes[3].StandbyCurrent = standby;
                m_Connection.SendLine("CURRENT A "+run.ToString(new CultureInfo("en-US")) + " " + standby.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Queries RTIME with no argument and accepts either one shared value or one value per
        /// axis.
        /// </summary>
        private void UpdateReduce()
        {
            try
            {
                String[] str = m_Connection.SendLineGetLine("RTIME").Split(null as char[]);
                // A single token, for example "200", sets ReduceTime to 200 on all four axes.
                if(str.Count() == 1)
                {
                    ushort rt = Convert.ToUInt16(str[0]);
                    _Axes[0].ReduceTime = rt;
                    _Axes[1].ReduceTime = rt;
                    _Axes[2].ReduceTime = rt;
                    _Axes[3].ReduceTime = rt;
                }
                else if (str.Count() == 4)
                {
                    _Axes[0].ReduceTime = Convert.ToUInt16(str[0]);
                    _Axes[1].ReduceTime = Convert.ToUInt16(str[1]);
                    _Axes[2].ReduceTime = Convert.ToUInt16(str[2]);
                    _Axes[3].ReduceTime = Convert.ToUInt16(str[3]);
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException e)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException e)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Writes the same reduce time to all four cached axes, then sends one RTIME command
        /// carrying that value.
        /// </summary>
        private void SetReduce(ushort reduce)
        {
            try
            {
                _Axes[0].ReduceTime = reduce;
                _Axes[1].ReduceTime = reduce;
                _Axes[2].ReduceTime = reduce;
                _Axes[3].ReduceTime = reduce;
                m_Connection.SendLine("RTIME "+reduce.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same one-or-four token rule as UpdateReduce, applied to the microstep resolution from
        /// the USTEP query.
        /// </summary>
        private void UpdateUStep()
        {
            try
            {
                String[] str = m_Connection.SendLineGetLine("USTEP").Split(null as char[]);
                // One token applies to every axis. For example, "16" sets UStepRes 16 on all four.
                if(str.Count() == 1)
                {
                    ushort ust = Convert.ToUInt16(str[0]);
                    _Axes[0].UStepRes = ust;
                    _Axes[1].UStepRes = ust;
                    _Axes[2].UStepRes = ust;
                    _Axes[3].UStepRes = ust;
                }
                else if (str.Count() == 4)
                {
                    _Axes[0].UStepRes = Convert.ToUInt16(str[0]);
                    _Axes[1].UStepRes = Convert.ToUInt16(str[1]);
                    _Axes[2].UStepRes = Convert.ToUInt16(str[2]);
                    _Axes[3].UStepRes = Convert.ToUInt16(str[3]);
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException e)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException e)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Applies one microstep value to all four cached axes and sends it without an axis letter.
        /// </summary>
        private void SetUStep(ushort ustep)
        {
            try
            {
                _Axes[0].UStepRes = ustep;
                _Axes[1].UStepRes = ustep;
                _Axes[2].UStepRes = ustep;
                _Axes[3].UStepRes = ustep;
                m_Connection.SendLine("USTEP "+ustep.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Per-axis microstep setters put the axis letter after USTEP and change only the matching
        /// _Axes entry (X is 0).
        /// </summary>
        private void SetUStepX(ushort ustep)
        {
            try
            {
                _Axes[0].UStepRes = ustep;
                m_Connection.SendLine("USTEP X "+ustep.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Y form, index 1.
        /// </summary>
        private void SetUStepY(ushort ustep)
        {
            try
            {
                _Axes[1].UStepRes = ustep;
                m_Connection.SendLine("USTEP Y "+ustep.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Z form, index 2.
        /// </summary>
        private void SetUStepZ(ushort ustep)
        {
            try
            {
                _Axes[2].UStepRes = ustep;
                m_Connection.SendLine("USTEP Z "+ustep.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// A form, index 3.
        /// </summary>
        private void SetUStepA(ushort ustep)
        {
            try
            {
                _Axes[3].UStepRes = ustep;
                m_Connection.SendLine("USTEP A "+ustep.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Scale is only ever set per axis in this file, and it has no matching query here. Each
        /// setter caches the value and sends SCALE with the axis letter.
        /// </summary>
        private void SetScaleX(ushort scale)
        {
            try
            {
                _Axes[0].Scale = scale;
                m_Connection.SendLine("SCALE X "+scale.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Y scale, cached in _Axes[1].
        /// </summary>
        private void SetScaleY(ushort scale)
        {
            try
            {
                _Axes[1].Scale = scale;
                m_Connection.SendLine("SCALE Y "+scale.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Z scale, cached in _Axes[2].
        /// </summary>
        private void SetScaleZ(ushort scale)
        {
            try
            {
                _Axes[2].Scale = scale;
                m_Connection.SendLine("SCALE Z "+scale.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// A scale, cached in _Axes[3].
        /// </summary>
        private void SetScaleA(ushort scale)
        {
            try
            {
                _Axes[3].Scale = scale;
                m_Connection.SendLine("SCALE A "+scale.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the X axis type as a boolean into _Axes[0].Resistive. The notifications run only
        /// when the read succeeds.
        /// </summary>
        private void UpdateAxisTypeX()
        {
            try
            {
                _Axes[0].Resistive = m_Connection.SendLineGetBoolean("AXISTYPE X");
                NotifyPropertyChanged("XResistive");
                // AResistive is raised from both the X and Z updates, so listeners re-read it
                // whenever either of those axes changes.
                NotifyPropertyChanged("AResistive");
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException e)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException e)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Y version, which raises only YResistive.
        /// </summary>
        private void UpdateAxisTypeY()
        {
            try
            {
                _Axes[1].Resistive = m_Connection.SendLineGetBoolean("AXISTYPE Y");
                NotifyPropertyChanged("YResistive");
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException e)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException e)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Z version, which stores into _Axes[2] and, like the X version, also raises AResistive.
        /// </summary>
        private void UpdateAxisTypeZ()
        {
            try
            {
                _Axes[2].Resistive = m_Connection.SendLineGetBoolean("AXISTYPE Z");
                NotifyPropertyChanged("ZResistive");
                NotifyPropertyChanged("AResistive");
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException e)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException e)
            {
                FormatErrorIncrement();
            }
        }
        #endregion

        #region IRMINATOR METHODS

        /// <summary>
        /// These queries add a trailing "?" (JDX ?), whereas the REVU queries further down do not.
        /// </summary>
        private void UpdateRX()
        {
            Update(ref _RX, "JDX ?");
        }

        /// <summary>
        /// Stores the flag in _RX and sends JDX 1 or 0. No notification is raised.
        /// </summary>
        private void SetRX(bool rx)
        {
            try
            {
                _RX = rx;
                if (_RX)
                {
                    m_Connection.SendLine("JDX 1");
                }
                else
                {
                    m_Connection.SendLine("JDX 0");
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Y counterpart, querying "JDY ?".
        /// </summary>
        private void UpdateRY()
        {
            Update(ref _RY, "JDY ?");
        }

        /// <summary>
        /// Y counterpart of SetRX, sending JDY.
        /// </summary>
        private void SetRY(bool ry)
        {
            try
            {
                _RY = ry;
                if (_RY)
                {
                    m_Connection.SendLine("JDY 1");
                }
                else
                {
                    m_Connection.SendLine("JDY 0");
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Z counterpart, querying "JDZ ?".
        /// </summary>
        private void UpdateRZ()
        {
            Update(ref _RZ, "JDZ ?");
        }

        /// <summary>
        /// Z counterpart of SetRX, sending JDZ.
        /// </summary>
        private void SetRZ(bool rz)
        {
            try
            {
                _RZ = rz;
                if (_RZ)
                {
                    m_Connection.SendLine("JDZ 1");
                }
                else
                {
                    m_Connection.SendLine("JDZ 0");
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the flag with "REVMU ?" into _RMU.
        /// </summary>
        private void UpdateReverseMultiUseWheel()
        {
            Update(ref _RMU, "REVMU ?");
        }

        /// <summary>
        /// Stores the flag in _RMU and sends REVMU 1 or 0.
        /// </summary>
        private void SetReverseMultiUseWheel(bool rmu)
        {
            try
            {
                _RMU = rmu;
                if(_RMU)
                {
                    m_Connection.SendLine("REVMU 1");
                }
                else
                {
                    m_Connection.SendLine("REVMU 0");
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the REVU X flag with no "?" into _RDX.
        /// </summary>
        private void UpdateRDX()
        {
            Update(ref _RDX, "REVU X");
        }

        /// <summary>
        /// Stores the flag in _RDX and sends REVU X 1 or 0.
        /// </summary>
        private void SetRDX(bool rx)
        {
            try
            {
                _RDX = rx;
                if (_RDX)
                {
                    m_Connection.SendLine("REVU X 1");
                }
                else
                {
                    m_Connection.SendLine("REVU X 0");
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Y form of UpdateRDX.
        /// </summary>
        private void UpdateRDY()
        {
            Update(ref _RDY, "REVU Y");
        }

        /// <summary>
        /// Y form of SetRDX, using _RDY.
        /// </summary>
        private void SetRDY(bool ry)
        {
            try
            {
                _RDY = ry;
                if (_RDY)
                {
                    m_Connection.SendLine("REVU Y 1");
                }
                else
                {
                    m_Connection.SendLine("REVU Y 0");
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Z form of UpdateRDX.
        /// </summary>
        private void UpdateRDZ()
        {
            Update(ref _RDZ, "REVU Z");
        }

        /// <summary>
        /// Z form of SetRDX, using _RDZ. As with the other setters, the field is assigned before
        /// the command is sent.
        /// </summary>
        private void SetRDZ(bool rz)
        {
            try
            {
                _RDZ = rz;
                if (_RDZ)
                {
                    m_Connection.SendLine("REVU Z 1");
                }
                else
                {
                    m_Connection.SendLine("REVU Z 0");
                }
            }
            catch (TimeoutException e)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
