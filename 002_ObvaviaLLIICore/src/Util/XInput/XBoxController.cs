using System;

namespace Obvavia.LLII_Core.Util.XInput
{
    /// <summary>
    /// The first Xbox controller, read through XInput: Poll() reads its state, the properties give the sticks, triggers and buttons
    /// of the last state read.
    /// </summary>
    public class XBoxController
    {
        private const int ERROR_SUCCESS = 0;
        // The dead zones XInput recommends (XINPUT_GAMEPAD_LEFT_THUMB_DEADZONE, XINPUT_GAMEPAD_RIGHT_THUMB_DEADZONE).
        private const double LEFT_DEAD_ZONE = 7849;
        private const double RIGHT_DEAD_ZONE = 8689;

        private XInputState _State;

        /// <summary>
        /// Reads the state of the controller. False when there is no controller, also where XInput itself is missing.
        /// </summary>
        public bool Poll()
        {
            XInputState state = new XInputState();
            try
            {
                if (XInput.XInputGetState(0, ref state) != ERROR_SUCCESS)
                    return false;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
            _State = state;
            return true;
        }

        public StickVector LeftThumbStick
        {
            get { return new StickVector(_State.Gamepad.sThumbLX, _State.Gamepad.sThumbLY, LEFT_DEAD_ZONE); }
        }

        public StickVector RightThumbStick
        {
            get { return new StickVector(_State.Gamepad.sThumbRX, _State.Gamepad.sThumbRY, RIGHT_DEAD_ZONE); }
        }

        /// <summary>
        /// The left trigger, 0 (released) to 1 (pressed fully).
        /// </summary>
        public double LeftTrigger
        {
            get { return _State.Gamepad.bLeftTrigger / 255.0; }
        }

        /// <summary>
        /// The right trigger, 0 (released) to 1 (pressed fully).
        /// </summary>
        public double RightTrigger
        {
            get { return _State.Gamepad.bRightTrigger / 255.0; }
        }

        public bool IsButtonPressed(ButtonFlags button)
        {
            return (_State.Gamepad.wButtons & (int)button) != 0;
        }
    }
}
