using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using FTD2XX_NET;
using Obvavia.LLII_Core.Util;

namespace Obvavia.LLII_Core
{
    /// <summary>
    /// A card with a LLII firmware version greater than or equal to 1.2.0. This class handels all of the functionality for the card that is exposed through the API.
    /// 
    /// 
    /// In short if you card has a serial number in the form LLI0044 or less then you should use <see cref="MotionCard"/> if it is greater then use this class. You can check the firmware version in the device
    /// manager. Right click "Obvavia_PC_Motion_Card" and then select 'Properties' and then select the 'Driver' tab. If the firmware version is greater
    /// then 1.1.0.0 then you should use this class.
    /// </summary>
    public partial class Motion2Card : Card, IComparable, IMotionCard
    {
        /// <summary>
        /// True if a sauron turret attatched.
        /// </summary>
        public bool TPresent
        {
            get
            {
                // True only when this card is type 120 and the turret found is type 121 with
                // ZPresent. Every read repeats the lookup.
                FindSauronTurret();
                return (Type == 120 && _SauronTurretCard != null && _SauronTurretCard.Type == 121 && _SauronTurretCard.ZPresent);
            }
        }
        /// <summary>
        /// True if objective lift is present, either by Z objective lift of lifted condensor card.
        /// </summary>
        public bool OPresent {
            get
            {
                // Both lookups run first so that the references tested below are current on every
                // read.
                FindCondensor();
                FindSauronTurret();

                // && binds tighter than ||, so this is true for either pairing. One is type 111 or
                // 118 with a type 112 condenser reporting XPresent. The other is type 120 with a
                // type 121 turret reporting XPresent.
                return ((Type == 111 || Type == 118) && (_CondensorCard != null && _CondensorCard.Type == 112) && _CondensorCard.XPresent ||
                    (Type == 120) && (_SauronTurretCard != null && _SauronTurretCard.Type == 121) && _SauronTurretCard.XPresent);

            }
        }

        /// <summary>
        /// The points that have previously been stored.
        /// </summary>
        [DoNotPrint()]
        public PointsView Points { get => _StoredPoints; set => _StoredPoints = value; }

        /// <summary>
        /// The points that have been store in the card.
        /// </summary>
        [DoNotPrint()]
        public M2PointsView M2Points { get => _Points;}

        /// <summary>
        /// True if the card is moving either through command or external influence like the joystick of placement.
        /// </summary>
        [DoNotPrint()]
        public bool IsMoving
        {
            get 
            {
                // A type 112 card reports only its own motion. Other types also report moving
                // while their condenser card moves, so waiting for IsMoving to go false waits for
                // both.
                if (Type == 112)
                {
                    return _Moving;
                }
                else
                {
                    // The pairing is refreshed before the condenser's flag is read.
                    FindCondensor();
                    if (_CondensorCard != null)
                    {
                        return (_Moving || _CondensorCard.IsMoving);
                    }
                    else
                    {
                        return _Moving;
                    }
                }
            }
        }
        /// <summary>
        /// Heat Sink Temperature Value in degrees C, only available if it is a card with temperature sensors.
        /// </summary>
        [DoNotPrint()]
        public double HeatSinkTemp { get => _HeatSinkTemp; }
        /// <summary>
        /// CPU Temperature in Degree C, only available if it is a card with temperature sensors.
        /// </summary>
        [DoNotPrint()]
        public double CPUTemp { get => _CPUTemp; }
        /// <summary>
        /// Tell the system if it should retreive temperatures, reduces spam on the cables.
        /// </summary>
        [DoNotPrint()]
        public bool RetreiveTemperatures { get; set; }

        /// <summary>
        /// True if following. Only returns meaningful value if this is one of the next follow cards selected in the "Set Next Follow" menu option.
        /// <para />
        /// Use with caution and monitor the values with events like <see cref="Card.PropertyChanged"/>. as you want the value to match what the followed card is doing,
        /// so make sure you are up to date on both cards.
        /// </summary>
        public bool LLFollowEnable
        {
            get
            {
                return _LinLabFollow;
            }

            set
            {
                // The old value is kept because the field is overwritten next and the event below
                // needs it. The field changes before the follow controller is touched, so the new
                // value stands even when there is no follow master.
                bool prior = _LinLabFollow;
                _LinLabFollow = value;

                // Captured before RemoveCard. The stop point below records this master's position,
                // while the check after RemoveCard reads FollowController.FollowMaster again.
                IMotionCard master = FollowController.FollowMaster;
                if (master != null)
                {
                    if (value)
                    {
                        // When Core.AutoZeroFollow is set, zeroing happens before the card joins
                        // the controller.
                        if (Core.AutoZeroFollow)
                            ZeroFollow();

                        FollowController.AddCard(this);
                        // Any earlier stop point is discarded once the card follows again.
                        _StopFollowing = null;
                    }
                    else
                    {
                        FollowController.RemoveCard(this);
                        if (FollowController.FollowMaster != this) //we don't start zeroing if we are the master.
                        {
                            // Only a Motion2Card master receives the follow point, named by this
                            // card's Description. Other masters still get the stop point and the
                            // event.
                            Motion2Card masterCard = FollowController.FollowMaster as Motion2Card;
                            if (masterCard != null)
                            {
                                masterCard.AddFollowPoint(Description);
                            }

                            // Position and raw position are taken from the master, not from this
                            // card.
                            _StopFollowing = new PointView()
                            {
                                Name = String.Format("{0} Stopped Following", Description),
                                Category = "Follow",
                                Grade = default(Grade),
                                X = master.Position.X,
                                Y = master.Position.Y,
                                Z = master.Position.Z,
                                Raw = master.RawPosition,
                                Style = PointStyle.Fix
                            }; //store the old point for apply to list.

                            // The event fires only on a change from true to false. Setting false
                            // when already false still replaces the stop point but raises nothing.
                            if ((prior) != value)
                            {//no event in null case.
                                master.OnFollowingStopped(new StoppedFollowingEventArgs(_StopFollowing));
                            }
                        }
                    }
                } //only allow in follow mode.

                // Raised on every set, including when the value is unchanged or there is no follow
                // master.
                NotifyPropertyChanged("LLFollowEnable");
            }
        }

        /// <summary>
        /// True if Card is the master of others who here are idle.
        /// </summary>
        public bool IsFollowMaster
        {
            get
            {
                return _IsMasterFollow;
            }
            set
            {
                _IsMasterFollow = value;
                NotifyPropertyChanged("IsFollowMaster");
            }
        }

        /// <summary>
        /// Once a card has stopped following this will hold the (optional information) of where it was when it did. This is so that if following to easily restart the sequence from that point onwards by pressing the remote button.
        /// </summary>
        [DoNotPrint()]
        public PointView StopedFollowing
        {
            get
            {
                return _StopFollowing;
            }
            set
            {
                _StopFollowing = value;
            }
        }

        /// <summary>
        /// Used to non trigger the card while still following. Equivilent on LinLab to Ignore Follow Property.
        /// </summary>
        public bool FollowIgnoreZ {
            get
            {
                return _FollowIgnoreZ;
            }
            set
            {
                _FollowIgnoreZ = value;
                NotifyPropertyChanged("FollowIgnoreZ");
            }
        }

        /// <summary>
        /// Used to set this card to be the zeroing card, pressing the remote button going two forwards. Equivilent on LinLab to "Follow Next Only" property.
        /// </summary>
        public bool FollowZOnly {
            get
            {
                return _FollowZOnly;
            }
            set
            {
                _FollowZOnly = value;
                NotifyPropertyChanged("FollowZOnly");
                // Setting FollowZOnly clears FollowIgnoreZ, but the FollowIgnoreZ setter does not
                // clear FollowZOnly, so both flags can end up true.
                if (_FollowZOnly == true)
                {
                    FollowIgnoreZ = false;//turn off other option.
                }
                
            }
        }

        /// <summary>
        /// The follow mode selected for this card. Used by <see cref="Card.ZeroFollow"/> and <see cref="Card.AddFollowPoint(string)"/>.
        /// </summary>
        public FollowMode FollowMode
        {
            get
            {
                // FollowIgnoreZ is tested first, so when both flags are set the mode reads as XY.
                if (this.FollowIgnoreZ)
                {
                    return FollowMode.XY;
                }
                else
                {
                    if (this.FollowZOnly)
                    {
                        return FollowMode.Z;
                    }
                    else
                    {
                        return FollowMode.XYZ;
                    }
                }
            }

            set
            {
                // Each case writes both flags. A value outside XYZ, XY and Z leaves them as they
                // are.
                switch (value)
                {
                    case FollowMode.XYZ:
                        FollowIgnoreZ = false;
                        FollowZOnly = false;
                        break;

                    case FollowMode.XY:
                        FollowIgnoreZ = true;
                        FollowZOnly = false;
                        break;

                    case FollowMode.Z:
                        FollowIgnoreZ = false;
                        FollowZOnly = true;
                        break;
                }
            }
        }

        /// <summary>
        /// The limit Polarity of the X axis. A value of (1) is active low, so set this value to (1) for SW1/SW2 to function correctly, given the hardware is limited by such switches.
        /// </summary>
        public bool LimPolX { get => _LimPolX; set => SetLimPolX(value); }
        /// <summary>
        /// The limit Polarity of the Y axis. A value of (1) is active low, so set this value to (1) for SW1/SW2 to function correctly, given the hardware is limited by such switches.
        /// </summary>
        public bool LimPolY { get => _LimPolY; set => SetLimPolY(value); }
        /// <summary>
        /// The limit Polarity of the Z axis. A value of (1) is active low, so set this value to (1) for SW1/SW2 to function correctly, given the hardware is limited by such switches.
        /// </summary>
        public bool LimPolZ { get => _LimPolZ; set => SetLimPolZ(value); }
        /// <summary>
        /// How long in milliseconds after the card stops moving before it applies reduce power to the stepper motors. This will heat the motor less, but cause them to lose holding power.
        /// </summary>
        public ushort Reduce { get => _Axes[0].ReduceTime; set => SetReduce(value); }

        /// <summary>
        /// Last Advertised percentage of Joysick of X full deflection, including Scaling and External Inputs.
        /// </summary>
        public double XPercent { get => _XPercent; }
        /// <summary>
        /// Last Advertised percentage of Joysick of Y full deflection,  including Scaling and External Inputs
        /// </summary>
        public double YPercent { get => _YPercent; }
        /// <summary>
        /// Last Advertised percentage of Joysick of Z full deflection, including Scaling and External Inputs
        /// </summary>
        public double ZPercent { get => _ZPercent; }
        /// <summary>
        /// Last Advertised percentage of Joysick of A full deflection, including Scaling and External Inputs
        /// </summary>
        public double APercent { get => _APercent; }
        /// <summary>
        /// Last Advertised percentage of Joysick of Z on the attached Condensor full deflection, including Scaling and External Inputs
        /// </summary>
        public double CPercent
        {
            get
            {
                FindCondensor();
                if (_CondensorCard != null)
                {
                    return _CondensorCard.ZPercent;
                }

                // Zero here looks the same as a centred condenser joystick. Check Condenser for
                // null to tell the two apart.
                return 0;
            }
        }

        /// <summary>
        /// The card that is associated with this cards condensor if any, that is a instance of this class with a <see cref="CardTypes"/> equal to a condensor.
        /// </summary>
        [DoNotPrint()]
        public Card Condenser { get => _CondensorCard; }

        /// <summary>
        /// The sauron turret card that is associated with this card, if any.
        /// </summary>
        public Card SauronTurret
        {
            get
            {
                return _SauronTurretCard;
            }
        }

        /// <summary>
        /// True if button remaped.
        /// </summary>
        public bool ButtonStepShortRemap { get => _Buttons[0].ShortRemap; set => SetButtonShortRemap(0, value, ButtonStepShortFunction); }
        /// <summary>
        /// The function that the short press is remaped to.
        /// </summary>
        public string ButtonStepShortFunction { get => _Buttons[0].ShortFunction; set => SetButtonShortRemap(0, ButtonStepShortRemap, value); }

        /// <summary>
        /// True if the Long press has been remapped.
        /// </summary>
        public bool ButtonStepLongRemap { get => _Buttons[0].LongRemap; set => SetButtonLongRemap(0, value, ButtonStepLongFunction); }
        /// <summary>
        /// The function that the long press is remaped to.
        /// </summary>
        public string ButtonStepLongFunction { get => _Buttons[0].LongFunction; set => SetButtonLongRemap(0, ButtonStepLongRemap, value); }

        /// <summary>
        /// The time for a long press in milliseconds.
        /// </summary>
        public int ButtonStepPressTimeFunction { get => _Buttons[0].LongPressTime; set => SetButtonPressTime(0, value); }

        /// <summary>
        /// True if button remaped.
        /// </summary>
        public bool ButtonMPShortRemap { get => _Buttons[1].ShortRemap; set => SetButtonShortRemap(1, value, ButtonMPShortFunction); }
        /// <summary>
        /// The function that the short press is remaped to.
        /// </summary>
        public string ButtonMPShortFunction { get => _Buttons[1].ShortFunction; set => SetButtonShortRemap(1, ButtonMPShortRemap, value); }

        /// <summary>
        /// True if the Long press has been remapped.
        /// </summary>
        public bool ButtonMPLongRemap { get => _Buttons[1].LongRemap; set => SetButtonLongRemap(1, value, ButtonMPLongFunction); }
        /// <summary>
        /// The function that the long press is remaped to.
        /// </summary>
        public string ButtonMPLongFunction { get => _Buttons[1].LongFunction; set => SetButtonLongRemap(1, ButtonMPLongRemap, value); }

        /// <summary>
        /// The time for a long press in milliseconds.
        /// </summary>
        public int ButtonMPPressTimeFunction { get => _Buttons[1].LongPressTime; set => SetButtonPressTime(1, value); }

        /// <summary> 
        /// True if button remaped.
        /// </summary>
        public bool ButtonMRShortRemap { get => _Buttons[2].ShortRemap; set => SetButtonShortRemap(2, value, ButtonMRShortFunction); }
        /// <summary>
        /// The function that the short press is remaped to.
        /// </summary>
        public string ButtonMRShortFunction { get => _Buttons[2].ShortFunction; set => SetButtonShortRemap(2, ButtonMRShortRemap, value); }

        /// <summary>
        /// True if the Long press has been remapped.
        /// </summary>
        public bool ButtonMRLongRemap { get => _Buttons[2].LongRemap; set => SetButtonLongRemap(2, value, ButtonMRLongFunction); }
        /// <summary>
        /// The function that the long press is remaped to.
        /// </summary>
        public string ButtonMRLongFunction { get => _Buttons[2].LongFunction; set => SetButtonLongRemap(2, ButtonMRLongRemap, value); }

        /// <summary>
        /// The time for a long press in milliseconds.
        /// </summary>
        public int ButtonMRPressTimeFunction { get => _Buttons[2].LongPressTime; set => SetButtonPressTime(2, value); }

        /// <summary> 
        /// True if button remaped.
        /// </summary>
        public bool ButtonHinShortRemap { get => _Buttons[3].ShortRemap; set => SetButtonShortRemap(3, value, ButtonHinShortFunction); }
        /// <summary>
        /// The function that the short press is remaped to.
        /// </summary>
        public string ButtonHinShortFunction { get => _Buttons[3].ShortFunction; set => SetButtonShortRemap(3, ButtonHinShortRemap, value); }

        /// <summary>
        /// True if the Long press has been remapped.
        /// </summary>
        public bool ButtonHinLongRemap { get => _Buttons[3].LongRemap; set => SetButtonLongRemap(3, value, ButtonHinLongFunction); }
        /// <summary>
        /// The function that the long press is remaped to.
        /// </summary>
        public string ButtonHinLongFunction { get => _Buttons[3].LongFunction; set => SetButtonLongRemap(3, ButtonHinLongRemap, value); }

        /// <summary>
        /// The time for a long press in milliseconds.
        /// </summary>
        public int ButtonHinPressTimeFunction { get => _Buttons[3].LongPressTime; set => SetButtonPressTime(3, value); }

        /// <summary> 
        /// True if button remaped.
        /// </summary>
        public bool ButtonHoutShortRemap { get => _Buttons[4].ShortRemap; set => SetButtonShortRemap(4, value, ButtonHoutShortFunction); }
        /// <summary>
        /// The function that the short press is remaped to.
        /// </summary>
        public string ButtonHoutShortFunction { get => _Buttons[4].ShortFunction; set => SetButtonShortRemap(4, ButtonHoutShortRemap, value); }

        /// <summary>
        /// True if the Long press has been remapped.
        /// </summary>
        public bool ButtonHoutLongRemap { get => _Buttons[4].LongRemap; set => SetButtonLongRemap(4, value, ButtonHoutLongFunction); }
        /// <summary>
        /// The function that the long press is remaped to.
        /// </summary>
        public string ButtonHoutLongFunction { get => _Buttons[4].LongFunction; set => SetButtonLongRemap(4, ButtonHoutLongRemap, value); }

        /// <summary>
        /// The time for a long press in milliseconds.
        /// </summary>
        public int ButtonHoutPressTimeFunction { get => _Buttons[4].LongPressTime; set => SetButtonPressTime(4, value); }

        /// <summary> 
        /// True if button remaped.
        /// </summary>
        public bool ButtonJMShortRemap { get => _Buttons[5].ShortRemap; set => SetButtonShortRemap(5, value, ButtonJMShortFunction); }

        /// <summary>
        /// The function that the short press is remaped to.
        /// </summary>
        public string ButtonJMShortFunction { get => _Buttons[5].ShortFunction; set => SetButtonShortRemap(5, ButtonJMShortRemap, value); }

        /// <summary>
        /// True if the Long press has been remapped.
        /// </summary>
        public bool ButtonJMLongRemap { get => _Buttons[5].LongRemap; set => SetButtonLongRemap(5, value, ButtonJMLongFunction); }
        /// <summary>
        /// The function that the long press is remaped to.
        /// </summary>
        public string ButtonJMLongFunction { get => _Buttons[5].LongFunction; set => SetButtonLongRemap(5, ButtonJMLongRemap, value); }

        /// <summary>
        /// The time for a long press in milliseconds.
        /// </summary>
        public int ButtonJMPressTimeFunction { get => _Buttons[5].LongPressTime; set => SetButtonPressTime(5, value); }

        /// <summary> 
        /// True if button remaped.
        /// </summary>
        public bool ButtonJStepShortRemap { get => _Buttons[6].ShortRemap; set => SetButtonShortRemap(6, value, ButtonJStepShortFunction); }
        /// <summary>
        /// The function that the short press is remaped to.
        /// </summary>
        public string ButtonJStepShortFunction { get => _Buttons[6].ShortFunction; set => SetButtonShortRemap(6, ButtonJStepShortRemap, value); }

        /// <summary>
        /// True if the Long press has been remapped.
        /// </summary>
        public bool ButtonJStepLongRemap { get => _Buttons[6].LongRemap; set => SetButtonLongRemap(6, value, ButtonJStepLongFunction); }
        /// <summary>
        /// The function that the long press is remaped to.
        /// </summary>
        public string ButtonJStepLongFunction { get => _Buttons[6].LongFunction; set => SetButtonLongRemap(6, ButtonJStepLongRemap, value); }

        /// <summary>
        /// The time for a long press in milliseconds.
        /// </summary>
        public int ButtonJStepPressTimeFunction { get => _Buttons[6].LongPressTime; set => SetButtonPressTime(6, value); }

        /// <summary>
        /// True if the remote button has been remaped
        /// </summary>
        public bool VelButtonXPRemap { get => _VelButtons[0].Remap; set => SetVelButtonsRemap(0, value, VelButtonXPFunction); }
        /// <summary>
        /// The function that the velocity button has been remaped to.
        /// </summary>
        public string VelButtonXPFunction { get => _VelButtons[0].Function; set => SetVelButtonsRemap(0, VelButtonXPRemap, value); }

        /// <summary>
        /// The slow speed setting for the velocity button.
        /// </summary>
        public int VelButtonXPSlow { get => _VelButtons[0].SlowSpeed; set => SetVelButtonsSlowSpeed(0, value); }
        /// <summary>
        /// The fast speed setting for the velocity button.
        /// </summary>
        public int VelButtonXPFast { get => _VelButtons[0].FastSpeed; set => SetVelButtonsFastSpeed(0, value); }

        /// <summary>
        /// True if the remote button has been remaped
        /// </summary>
        public bool VelButtonXMRemap { get => _VelButtons[1].Remap; set => SetVelButtonsRemap(1, value, VelButtonXMFunction); }
        /// <summary>
        /// The function that the velocity button has been remaped to.
        /// </summary>
        public string VelButtonXMFunction { get => _VelButtons[1].Function; set => SetVelButtonsRemap(1, VelButtonXMRemap, value); }
        /// <summary>
        /// The slow speed setting for the velocity button.
        /// </summary>
        public int VelButtonXMSlow { get => _VelButtons[1].SlowSpeed; set => SetVelButtonsSlowSpeed(1, value); }
        /// <summary>
        /// The fast speed setting for the velocity button.
        /// </summary>
        public int VelButtonXMFast { get => _VelButtons[1].FastSpeed; set => SetVelButtonsFastSpeed(1, value); }

        /// <summary>
        /// True if the remote button has been remaped
        /// </summary>
        public bool VelButtonYPRemap { get => _VelButtons[2].Remap; set => SetVelButtonsRemap(2, value, VelButtonYPFunction); }
        /// <summary>
        /// The function that the velocity button has been remaped to.
        /// </summary>
        public string VelButtonYPFunction { get => _VelButtons[2].Function; set => SetVelButtonsRemap(2, VelButtonYPRemap, value); }
        /// <summary>
        /// The slow speed setting for the velocity button.
        /// </summary>
        public int VelButtonYPSlow { get => _VelButtons[2].SlowSpeed; set => SetVelButtonsSlowSpeed(2, value); }
        /// <summary>
        /// The fast speed setting for the velocity button.
        /// </summary>
        public int VelButtonYPFast { get => _VelButtons[2].FastSpeed; set => SetVelButtonsFastSpeed(2, value); }

        /// <summary>
        /// True if the remote button has been remaped
        /// </summary>
        public bool VelButtonYMRemap { get => _VelButtons[3].Remap; set => SetVelButtonsRemap(3, value, VelButtonYMFunction); }
        /// <summary>
        /// The function that the velocity button has been remaped to.
        /// </summary>
        public string VelButtonYMFunction { get => _VelButtons[3].Function; set => SetVelButtonsRemap(3, VelButtonYMRemap, value); }

        /// <summary>
        /// The slow speed setting for the velocity button.
        /// </summary>
        public int VelButtonYMSlow { get => _VelButtons[3].SlowSpeed; set => SetVelButtonsSlowSpeed(3, value); }
        /// <summary>
        /// The fast speed setting for the velocity button.
        /// </summary>
        public int VelButtonYMFast { get => _VelButtons[3].FastSpeed; set => SetVelButtonsFastSpeed(3, value); }

        /// <summary>
        /// True if the remote button has been remaped
        /// </summary>
        public bool VelButtonZPRemap { get => _VelButtons[4].Remap; set => SetVelButtonsRemap(4, value, VelButtonZPFunction); }
        /// <summary>
        /// The function that the velocity button has been remaped to.
        /// </summary>
        public string VelButtonZPFunction { get => _VelButtons[4].Function; set => SetVelButtonsRemap(4, VelButtonZPRemap, value); }

        /// <summary>
        /// The slow speed setting for the velocity button.
        /// </summary>
        public int VelButtonZPSlow { get => _VelButtons[4].SlowSpeed; set => SetVelButtonsSlowSpeed(4, value); }
        /// <summary>
        /// The fast speed setting for the velocity button.
        /// </summary>
        public int VelButtonZPFast { get => _VelButtons[4].FastSpeed; set => SetVelButtonsFastSpeed(4, value); }

        /// <summary>
        /// True if the remote button has been remaped.
        /// </summary>
        public bool VelButtonZMRemap { get => _VelButtons[5].Remap; set => SetVelButtonsRemap(5, value, VelButtonZMFunction); }
        /// <summary>
        /// The function that the velocity button has been remaped to.
        /// </summary>
        public string VelButtonZMFunction { get => _VelButtons[5].Function; set => SetVelButtonsRemap(5, VelButtonZMRemap, value); }

        /// <summary>
        /// The slow speed setting for the velocity button.
        /// </summary>
        public int VelButtonZMSlow { get => _VelButtons[5].SlowSpeed; set => SetVelButtonsSlowSpeed(5, value); }
        /// <summary>
        /// The fast speed setting for the velocity button.
        /// </summary>
        public int VelButtonZMFast { get => _VelButtons[5].FastSpeed; set => SetVelButtonsFastSpeed(5, value); }

        /// <summary>
        /// Advertises the current state of the TTL
        /// </summary>
        public bool TTL1On { get => _TTL[0].On; set => this.SetTTL1On(value); }
        /// <summary>
        /// Advertises the current state of the TTL
        /// </summary>
        public bool TTL2On{ get => _TTL[1].On; set => this.SetTTL2On(value); }
        /// <summary>
        /// Advertises the current state of the TTL
        /// </summary>
        public bool TTL3On { get => _TTL[2].On; set => this.SetTTL3On(value); }

        /// <summary>
        /// True if the TTL is set to input. An Input TTL cant be turned off.
        /// </summary>
        public bool TTL1Input { get => _TTL[0].Input; set => this.SetTTL1Input(value); }
        /// <summary>
        /// True if the TTL is set to input. An Input TTL cant be turned off.
        /// </summary>
        public bool TTL2Input {get => _TTL[1].Input; set => this.SetTTL2Input(value); }
        /// <summary>
        /// True if the TTL is set to input. An Input TTL cant be turned off.
        /// </summary>
        public bool TTL3Input {get => _TTL[2].Input; set => this.SetTTL3Input(value); }

        /// <summary>
        /// The edge of the signal on which the TTL input activates.
        /// </summary>
        public EdgeMode TTL1InEdge { get => _TTL[0].InEdge; set => this.SetTTL1InEdge(value); }
        /// <summary>
        /// The edge of the signal on which the TTL input activates.
        /// </summary>
        public EdgeMode TTL2InEdge { get => _TTL[1].InEdge; set => this.SetTTL2InEdge(value); }
        /// <summary>
        /// The edge of the signal on which the TTL input activates.
        /// </summary>
        public EdgeMode TTL3InEdge { get => _TTL[2].InEdge; set => this.SetTTL3InEdge(value); }

        /// <summary>
        /// The function that the TTL is assigned to, when the input has been triggered.
        /// </summary>
        public string TTL1InFunction { get => _TTL[0].InFunction; set => this.SetTTL1InFunction(value); }
        /// <summary>
        /// The function that the TTL is assigned to, when the input has been triggered.
        /// </summary>
        public string TTL2InFunction { get => _TTL[1].InFunction; set => this.SetTTL2InFunction(value); }
        /// <summary>
        /// The function that the TTL is assigned to, when the input has been triggered.
        /// </summary>
        public string TTL3InFunction { get => _TTL[2].InFunction; set => this.SetTTL3InFunction(value); }

        /// <summary>
        /// The edge mode to trigger the TTL on.
        /// </summary>
        public EdgeMode TTL1OutEdge { get => _TTL[0].OutEdge; set => this.SetTTL1OutEdge(value); }
        /// <summary>
        /// The edge mode to trigger the TTL on.
        /// </summary>
        public EdgeMode TTL2OutEdge { get => _TTL[1].OutEdge; set => this.SetTTL2OutEdge(value); }
        /// <summary>
        /// The edge mode to trigger the TTL on.
        /// </summary>
        public EdgeMode TTL3OutEdge { get => _TTL[2].OutEdge; set => this.SetTTL3OutEdge(value); }

        /// <summary>
        /// The function set to be called when the TTL triggers.
        /// </summary>
        public ushort TTL1OutFunction { get => _TTL[0].OutFunction; set => this.SetTTL1OutFunction(value); }
        /// <summary>
        /// The function set to be called when the TTL triggers.
        /// </summary>
        public ushort TTL2OutFunction { get => _TTL[1].OutFunction; set => this.SetTTL2OutFunction(value); }
        /// <summary>
        /// The function set to be called when the TTL triggers.
        /// </summary>
        public ushort TTL3OutFunction { get => _TTL[2].OutFunction; set => this.SetTTL3OutFunction(value); }

        /// <summary>
        /// How long in milliseconds the TTL will change state.
        /// </summary>
        public ushort TTL1OutTime { get => _TTL[0].OutTime; set => this.SetTTL1OutTime(value); }
        /// <summary>
        /// How long in milliseconds the TTL will change state.
        /// </summary>
        public ushort TTL2OutTime { get => _TTL[1].OutTime; set => this.SetTTL2OutTime(value); }
        /// <summary>
        /// How long in milliseconds the TTL will change state.
        /// </summary>
        public ushort TTL3OutTime { get => _TTL[2].OutTime; set => this.SetTTL3OutTime(value); }

        /// <summary>
        /// The data structure for encoding positional cards that's useful to NiView, consider this for now a unofficial API but stable sense.
        /// 
        /// </summary>
        [DoNotPrint()]
        public PositionData PositionData
        {
            get
            {

                return _PositionData;
            }
        }

        /// <summary>
        /// Gets or sets the Sauron numbered position of the attached sauron card.
        /// </summary>
        /// <value>
        /// The sauron positon.
        /// </value>
        public byte SauronPositon
        {
            get
            {
                // Reads come from the turret card when one is found, otherwise from this card's
                // own field.
                FindSauronTurret();
                if (_SauronTurretCard == null)
                {
                    return _SauronPositon;
                }
                else
                {
                    return _SauronTurretCard.SauronPositon;
                }
            }
            set
            {
                // With a turret found, the write goes to the turret card's property instead of
                // this card's setter. Unlike the description and speed setters, nothing here
                // raises PropertyChanged on this card.
                FindSauronTurret();
                if (_SauronTurretCard == null)
                {
                    SetSauronPositon(value);
                }
                else
                {
                    _SauronTurretCard.SauronPositon = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is at position 1.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is at position 1; otherwise, <c>false</c>.
        /// </value>
        public bool SauronIsPositon1
        {
            get
            {
                return SauronPositon == 1;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is at position 2.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is at position 2; otherwise, <c>false</c>.
        /// </value>
        public bool SauronIsPositon2
        {
            get
            {
                return SauronPositon == 2;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is at position 3.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is at position 3; otherwise, <c>false</c>.
        /// </value>
        public bool SauronIsPositon3
        {
            get
            {
                return SauronPositon == 3;
            }
        }

        /// <summary>
        /// Gets the state of the sauron turret.
        /// </summary>
        /// <value>
        /// The sauron state.
        /// </value>
        public byte SauronState
        {
            get
            {
                FindSauronTurret();
                if (_SauronTurretCard == null)
                {
                    return _SauronState;
                }
                else
                {
                    return _SauronTurretCard.SauronState;
                }
            }
        }

        /// <summary>
        /// Gets or sets the sauron1 desc.
        /// </summary>
        /// <value>
        /// The sauron1 desc.
        /// </value>
        public string Sauron1Desc
        {
            get
            {
                FindSauronTurret();
                if (_SauronTurretCard == null)
                {
                    return _Sauron1Desc;
                }
                else
                {
                    return _SauronTurretCard.Sauron1Desc;
                }
            }
            set
            {
                FindSauronTurret();
                if (_SauronTurretCard == null)
                {
                   SetSauron1Desc(value);
                }
                else
                {
                    _SauronTurretCard.Sauron1Desc = value;
                }
                // Raised on this card whichever route took the write, so bindings on this card see
                // the change.
                NotifyPropertyChanged("Sauron1Desc");
            }
        }

        /// <summary>
        /// Gets or sets the sauron2 desc.
        /// </summary>
        /// <value>
        /// The sauron2 desc.
        /// </value>
        public string Sauron2Desc
        {
            get
            {
                FindSauronTurret();
                if (_SauronTurretCard == null)
                {
                    return _Sauron2Desc;
                }
                else
                {
                    return _SauronTurretCard.Sauron2Desc;
                }
            }
            set
            {
                FindSauronTurret();
                if (_SauronTurretCard == null)
                {
                    SetSauron2Desc(value);
                }
                else
                {
                    _SauronTurretCard.Sauron2Desc = value;
                }
                NotifyPropertyChanged("Sauron2Desc");
            }
        }

        /// <summary>
        /// Gets or sets the sauron3 desc.
        /// </summary>
        /// <value>
        /// The sauron3 desc.
        /// </value>
        public string Sauron3Desc
        {
            get
            {
                FindSauronTurret();
                if (_SauronTurretCard == null)
                {
                    return _Sauron3Desc;
                }
                else
                {
                    return _SauronTurretCard.Sauron3Desc;
                }
            }
            set
            {
                FindSauronTurret();
                if (_SauronTurretCard == null)
                {
                    SetSauron3Desc(value);
                }
                else
                {
                    _SauronTurretCard.Sauron3Desc = value;
                }
                NotifyPropertyChanged("Sauron3Desc");
            }
        }

        /// <summary>
        /// Gets or sets the sauron speed.
        /// </summary>
        /// <value>
        /// The sauron speed.
        /// </value>
        public double SauronSpeed
        {
            get
            {
                FindSauronTurret();
                if (_SauronTurretCard == null)
                {
                    return _SauronSpeed;
                }
                else
                {
                    return _SauronTurretCard.SauronSpeed;
                }
            }
            set
            {
                FindSauronTurret();
                if (_SauronTurretCard == null)
                {
                    SetSauronSpeed(value);
                }
                else
                {
                    _SauronTurretCard.SauronSpeed = value;
                }
                NotifyPropertyChanged("SauronSpeed");
            }
        }

        /// <summary>
        /// Disposes the card, stops the timer fully disposing it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Waits for any tick in progress to finish before the timer is stopped and disposed.
            lock (timerLock)
            {
                _Timer.Stop();
                _Timer.Dispose();
            }
        }


        private void Timer_Tick(object sender, ElapsedEventArgs e)
        {
            // The whole poll runs under timerLock so Dispose cannot stop and dispose the timer
            // halfway through a tick.
            lock (timerLock)
            {
                // The state counter runs 0 to 19 and each tick does one poll. State 1 reads the
                // objective on types 112 and 121, state 2 the sauron state on type 121, and state
                // 9 the temperatures when RetreiveTemperatures is set; in every other case the
                // tick reads volatile info. These exact-match tests must stay ahead of the
                // even/odd tests below, or state 2 would fall into the even branch and state 9
                // into the odd one.
                if (state == 1)
                {
                    if (Type == 112 || Type == 121)
                    {
                        UpdateObjective();
                    }else
                        VolitileInfo();
                }
                else if (state == 2)
                {
                    if (Type == 121)
                    {
                        UpdateSauronState();
                    }
                    else
                        VolitileInfo(); 
                }
                else if (state == 9)
                {
                    if (RetreiveTemperatures)
                    {
                        UpdateTemperatures();
                    }
                    else
                        VolitileInfo();
                }
                else if (state % 2 == 0)
                    VolitileInfo();
                else
                {
                    // Only odd states other than 1 and 9 reach here: 3, 5, 7, 11, 13, 15, 17 and
                    // 19. So when RetreiveRawLimits is set, raw limits are read up to eight times
                    // per 20-tick cycle, on top of the volatile info.
                    VolitileInfo();

                    if (RetreiveRawLimits)
                        UpdateRawLimits();

                }

                // The counter advances after the poll, so state 0 is used once per cycle. With the
                // wrap at 20, the objective, the sauron state and the temperatures are each read
                // once every 20 ticks.
                state = state + 1;
                if (state >= 20)
                    state = 0;



                // Raised while timerLock is still held, so handlers run inside the lock. A handler
                // must not wait on another thread that needs timerLock, such as one calling
                // Dispose.
                if (this.NewValues != null) //not owt to do with card but a good place to check.
                    this.NewValues(this, new EventArgs());
            }
        }

        /// <summary>
        /// True if the card timer has been disabled for external purposes.
        /// </summary>
        /// <returns></returns>
        public override bool Paused()
        {
            // Reflects the timer's Enabled flag, which Start and Stop set.
            return !_Timer.Enabled;
        }

        /// <summary>
        /// Pauses the timer from ticking, used for the card reset function and not intended for general use. If the timer is currently ticking then
        /// it will stop the timer, else it restart it. Don't use this unless you really have to.
        /// </summary>
        public override void PauseTick(bool pause)
        {
            // true stops polling and false restarts it. The timer is not disposed, so it can be
            // started again.
            if (pause)
            {
                _Timer.Stop();
            }
            else
            {
                _Timer.Start();
            }
        }

        /// <summary>
        /// Convert the  Production ID (base10) to the Card type numeric code for machines newer than LLI0140. This so you can interface use LlCs API like before.
        /// </summary>
        /// <returns></returns>
        public override ushort GetRawType()
        {
            // Adds 100 to m_Type, so an m_Type of 12 gives 112. In the default unchecked context,
            // the cast wraps if the sum exceeds 65535.
            return (ushort)(m_Type + 100); //this should work on all cards now, given it is base 10 dictionary map like the old ProdIDs were.
        }


        /// <summary>
        /// Raises the FollowStopped event. This is to handle Direct operations outside of the follow controller.
        /// </summary>
        /// <param name="e">The <see cref="StoppedFollowingEventArgs"/> instance containing the event data.</param>
        public void OnFollowingStopped(StoppedFollowingEventArgs e)
        {
            // The null-conditional invoke means that with no subscribers nothing is called and
            // nothing throws. LLFollowEnable on another card uses this to raise the event on the
            // master.
            FollowStopped?.Invoke(this, e);
        }

        /// <summary>
        /// Downloads all the details from the device, overwriting any assumed state from the card, is there is any to conflict with.
        /// </summary>
        public override void Talk2Card()
        {
            #region Download Values.

            // Takes no lock of its own, so a running timer can still poll while the reads run.
            // PauseTick(true) stops that.
            PositionInfo(); //Read Only

            UpdateType(); //Read Only

            UpdateSubType();//Read Only

            UpdateVersion();//Read Only

            UpdateID(); //Read only(??)

            UpdateSerial(); //Read Only

            UpdateHWRev(); //Read Only

            UpdateUID(); //Read only

            //For the PPL Card
            UpdatePPLType(); //r-o

            UpdatePPLUID(); //r-o

            UpdatePPLSerial(); //r-o

            UpdatePPLVersion(); //r-0



            UpdateDescription();//Read/Write

            UpdateStatus(); //R-O

            UpdatePosition();//Read/writable

            UpdateLimits();//Read only

            UpdateAngle();//

            UpdateTopSpeed(); //Read/Write

            UpdateFirst();

            UpdateAcceleration();

            UpdateJerk();

            UpdateJTopSpeed();

            UpdateJAcceleration();

            UpdateTopSpeedZ();

            UpdateFirstZ();

            UpdateAccelerationZ();

            UpdateJerkZ();

            UpdateJTopSpeedZ();

            UpdateJAccelerationZ();

            UpdateJSpeed();

            UpdateJSSpeed();
            UpdateTrapezoid();

            UpdateStepSize();

            UpdateFixedHomeIn();
            UpdateHomeInPos();
            UpdateHomeOutPos();

            UpdateOffset();

            UpdateRX();

            UpdateRY();

            UpdateRZ();

            UpdateReverseMultiUseWheel();

            UpdateRDX();

            UpdateRDY();

            UpdateRDZ();

            UpdateRDA();

            UpdateRMX();

            UpdateRMY();

            UpdateRMZ();
            UpdateRMA();

            UpdateRS();

            UpdatePPLEnableX();

            UpdatePPLEnableY();

            UpdatePPLEnableZ();

            UpdateLowL();

            UpdateHighL();

            UpdateInTolerance();

            UpdateOutTolerance();

            UpdateCurrent();

            UpdateAutoAngle();

            UpdateApproach();

            UpdateNegAngles();

            UpdateXLeftR();

            UpdateAngleAdjust();

            UpdateStepSizeX();
            UpdateStepSizeY();
            UpdateStepSizeZ();
            UpdateStepSizeA();

            UpdateObjective();

            UpdateObjectiveLift();

            UpdateObjectiveDisp();

            UpdateObjectiveChangeSpeed();
            UpdateObjectiveChangeSlowSpeed();
            UpdateObjectiveChangeSlowDistance();
            UpdateObjectiveFollow();

            UpdateObj1Desc();

            UpdateObj2Desc();

            UpdateUStep();
            UpdateScale();

            UpdateAxisTypeX();

            UpdateAxisTypeY();

            UpdateAxisTypeZ();

            UpdateLimPolX();

            UpdateLimPolY();

            UpdateLimPolZ();

            UpdateReduce();


            // Seven buttons, indexes 0 to 6, match the Step, MP, MR, Hin, Hout, JM and JStep
            // properties. The bound has to change with that list.
            for (byte r = 0; r < 7; r++)
            {
                UpdateButtonsShortRemap(r);

                UpdateButtonsLongRemap(r);

                UpdateButtonPressTime(r);
            }

            // Six velocity buttons, indexes 0 to 5, match the XP, XM, YP, YM, ZP and ZM
            // properties.
            for (byte r = 0; r < 6; r++)
            {
                UpdateVelButtonsRemap(r);

                UpdateVelButtonsSlowSpeed(r);

                UpdateVelButtonsFastSpeed(r);
            }

            UpdateTTL1On();

            UpdateTTL2On();

            UpdateTTL3On();

            UpdateTTL1Input();

            UpdateTTL2Input();

            UpdateTTL3Input();

            UpdateTTL1InEdge();

            UpdateTTL2InEdge();

            UpdateTTL3InEdge();

            UpdateTTL1InFunction();

            UpdateTTL2InFunction();

            UpdateTTL3InFunction();

            UpdateTTL1OutEdge();

            UpdateTTL2OutEdge();

            UpdateTTL3OutEdge();

            UpdateTTL1OutFunction();

            UpdateTTL2OutFunction();

            UpdateTTL3OutFunction();

            UpdateTTL1OutTime();

            UpdateTTL2OutTime();

            UpdateTTL3OutTime();

            UpdateFollowABCD();

            UpdatePPL();


            UpdateJoystickCenter();

            UpdateJoystickDeadzone();

            UpdateJoystickRanges();

            UpdateJoystickScales();

            UpdateSauron1Desc();

            UpdateSauron2Desc();

            UpdateSauron3Desc();

            UpdateSauronSpeed();

            UpdateSauronState();

            #endregion Download Values

        }

        /// <summary>
        /// A method that allows for the Z axis to be calibrated so you can determine
        /// how fast it will move.
        /// </summary>
        /// <param name="start">Moving position for the Z-drive.</param>
        /// <param name="end">Moving position for the Z-drive.</param>
        /// <param name="distance">The distance moved bwtween the above.</param>
        public void CalibrateZ(double start, double end, double distance)
        {
            // Rescales the microstep count by the ratio of the distance actually moved to the
            // distance the card reported. For example, ZUstep 256, MicronsToRaw(distance) 1000 and
            // |start - end| 500 give 512. The old ZUstep is read before the assignment. If start
            // equals end, the quotient is infinite or NaN and Convert.ToUInt16 throws
            // OverflowException. It also throws when the rounded result is above 65535.
            ZUstep = Convert.ToUInt16(Math.Abs(Math.Round((MicronsToRaw(distance) * ZUstep / Math.Abs(start - end)))));

        }

        /// <summary>
        /// True if this card can approach. Equivilent on LinLab to the Approach property
        /// </summary>
        /// <returns></returns>
        private bool CanApproach()
        {
            //support list: if a card is in this list then it can approach.

            if (m_Type == 105 ||
                m_Type == 108 ||
                m_Type == 116 ||
                m_Type == 114 ||
                m_Type == 117 ||
                m_Type == 119)
            {
                // Only the listed codes can approach. A type not added here returns false.
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Looks for a card at an adjacent ID (ID - 1 or ID + 1) whose type is 112 or 121 and keeps
        /// it in _CondensorCard with change handlers attached. Getters such as IsMoving, OPresent
        /// and CPercent call this, so simply reading them can rescan Core.Cards, move subscriptions
        /// and raise PropertyChanged.
        /// </summary>
        public void FindCondensor()
        {
            // Kept so the end of the method can tell whether the pairing changed.
            Motion2Card _CondensorCard_old = _CondensorCard;
            // With no card list nothing can be matched, and the current reference is left as it
            // is.
            if (Core.Cards == null)
                return;
            // Types 112 and 121 are the partner types themselves and never search.
            if ((Type == 112 || Type == 121)) //if it's the condensor card then skip
                return;

            // A cached card is kept while its type is still 112 or 121. Only when its type has
            // changed are the handlers detached and a new search made.
            if (_CondensorCard != null)
            {
                // A reference to this card itself is dropped, and the method returns before the
                // change notification at the end.
                if (_CondensorCard == this) {
                    _CondensorCard = null;
                    return;
                }

                if ((_CondensorCard.Type == 112) || (_CondensorCard.Type == 121)) //if it's the condensor card then skip (it might have been disconnected)
                    return;

                // Both handlers come off before the reference is cleared, so the old card stops
                // calling back into this one.
                _CondensorCard.TypeChanged -= this.Handler_CondenserTypeChanged;
                _CondensorCard.PropertyChanged -= this.CondensorCard_PropertyChanged;
                _CondensorCard = null;
            }

            _CondensorCard = null;

            // Only types 111, 118 and 120 search for a partner. Any other type ends with no
            // condenser card.
            if ((Type == 111 || Type == 118 || Type == 120))
            {
                if (_CondensorCard == null)
                {
                    foreach (Card c in Core.Cards)
                    {
                        if (c is Motion2Card)
                        {
                            if ((c.Type == 112 || c.Type == 121))
                            {
                                // Adjacent ID is the only match rule. When several cards qualify,
                                // the last one in Core.Cards wins.
                                if ((c as Motion2Card).ID == (ID - 1) || (c as Motion2Card).ID == (ID + 1))
                                {
                                    //assume this is the condensor card then, only cards with type 112/121 are supported presently so no further need to crosscheck.
                                    //assigns the action handler.
                                    if (_CondensorCard != null)  // if there is a debug memory leak here it an unsubscribed event handler, we will trap for that in the bad case
                                        _CondensorCard.PropertyChanged -= this.CondensorCard_PropertyChanged;
                                    _CondensorCard = c as Motion2Card;
                                    // TypeChanged is subscribed only for a type 112 partner; a
                                    // type 121 partner gets the PropertyChanged handler alone.
                                    if (c.Type != 121)
                                    {
                                        _CondensorCard.TypeChanged += this.Handler_CondenserTypeChanged;
                                    }
                                    _CondensorCard.PropertyChanged += this.CondensorCard_PropertyChanged;
                                }
                            }
                        }
                    }
                }
            }

            // CPresent and OPresent are raised only when the reference actually changed. The early
            // returns above never raise them.
            if (_CondensorCard_old != _CondensorCard)
            {
                NotifyPropertyChanged("CPresent");
                NotifyPropertyChanged("OPresent");
            }
        }
    }
}
