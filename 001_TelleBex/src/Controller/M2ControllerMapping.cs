/*
 * Drives a Motion2Card from an XInput gamepad, using a button and axis mapping that XmlSerializer
 * loads and saves. Process is the per-poll entry point. It first turns stick and trigger
 * deflection into one velocity per axis through ProformAxis and SetSpeed. It then runs the action
 * bound to each pressed button through ProformButton. The only state is the bindings, scales and
 * sensitivities, which are read on every call.
 */
using System.Xml.Serialization;

using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util.XInput;

namespace TelleBex.Controller
{
	/// <summary>
	/// Each public property is one serialized element. An element missing from the XML leaves its
	/// property at the default, which is None for the enums and 0 for the doubles.
	/// </summary>
	[XmlRoot("M2ControllerMapping")]
	public class M2ControllerMapping
	{
		[XmlElement("LeftThumb_X")]
		public AxisFunctions LeftThumb_X
		{ get; set; }

		[XmlElement("LeftThumb_Y")]
		public AxisFunctions LeftThumb_Y
		{ get; set; }

		[XmlElement("RightThumb_X")]
		public AxisFunctions RightThumb_X
		{ get; set; }

		[XmlElement("RightThumb_Y")]
		public AxisFunctions RightThumb_Y
		{ get; set; }

		[XmlElement("LeftTrigger")]
		public AxisFunctions LeftTrigger
		{ get; set; }

		/// <summary>
		/// Multiplies the raw left trigger value before SetSpeed sees it, and the axis sensitivity
		/// is applied on top of that later.
		/// </summary>
		[XmlElement("LeftTriggerScale")]
		public double LeftTriggerScale
		{ get; set; }
		
		[XmlElement("RightTrigger")]
		public AxisFunctions RightTrigger
		{ get; set; }
		
		[XmlElement("RightTriggerScale")]
		public double RightTriggerScale
		{ get; set; }

		[XmlElement("DPad_Up")]
		public ButtonFunctions DPad_Up
		{ get; set; }

		[XmlElement("DPad_Down")]
		public ButtonFunctions DPad_Down
		{ get; set; }

		[XmlElement("DPad_Left")]
		public ButtonFunctions DPad_Left
		{ get; set; }

		[XmlElement("DPad_Right")]
		public ButtonFunctions DPad_Right
		{ get; set; }

		[XmlElement("Start")]
		public ButtonFunctions Start
		{ get; set; }

		[XmlElement("Back")]
		public ButtonFunctions Back
		{ get; set; }

		[XmlElement("Left_Thumb")]
		public ButtonFunctions Left_Thumb
		{ get; set; }

		[XmlElement("Right_Thumb")]
		public ButtonFunctions Right_Thumb
		{ get; set; }

		[XmlElement("Left_Shoulder")]
		public ButtonFunctions Left_Shoulder
		{ get; set; }

		[XmlElement("Right_Shoulder")]
		public ButtonFunctions Right_Shoulder
		{ get; set; }

		[XmlElement("A")]
		public ButtonFunctions A
		{ get; set; }

		[XmlElement("B")]
		public ButtonFunctions B
		{ get; set; }

		[XmlElement("X")]
		public ButtonFunctions X
		{ get; set; }

		[XmlElement("Y")]
		public ButtonFunctions Y
		{ get; set; }

		/// <summary>
		/// Final multiplier for the X velocity; if left at 0, X is always commanded to 0 however
		/// far a stick is pushed.
		/// </summary>
		[XmlElement("X_Sensitivity")]
		public double X_Sensitivity
		{ get; set; }

		[XmlElement("Y_Sensitivity")]
		public double Y_Sensitivity
		{ get; set; }

		[XmlElement("Z_Sensitivity")]
		public double Z_Sensitivity
		{ get; set; }

		/// <summary>
		/// A_Sensitivity applies when the card reports A connected, and C_Sensitivity is used only
		/// when A is not connected but C is present.
		/// </summary>
		[XmlElement("A_Sensitivity")]
		public double A_Sensitivity
		{ get; set; }

		[XmlElement("C_Sensitivity")]
		public double C_Sensitivity
		{ get; set; }

		/// <summary>
		/// XmlSerializer writes these members by name, so renaming one stops saved mappings that
		/// use the old name from loading.
		/// </summary>
		public enum ButtonFunctions
		{
			None,
			Stop,
			ZeroAll,
			ZeroX,
			ZeroY,
			ZeroZ,
			ZeroA,
			ZeroC,
			HomeOut,
			HomeIn,
			StepIn,
			StepOut,
			SavePoint,
			NextPoint,
			PreviousPoint,
			ClearPoint
		}

		public enum AxisFunctions
		{
			None,
			X,
			Y,
			Z,
			AC
		}

		/// <summary>
		/// Carries out one bound action on the card; None, or a value outside the enum, does
		/// nothing.
		/// </summary>
		public void ProformButton(Motion2Card card, ButtonFunctions button)
		{
			switch(button)
			{
				case ButtonFunctions.None:
					break;

				case ButtonFunctions.Stop:
					card.Stop();
					break;
					
				case ButtonFunctions.ZeroAll:
					card.ZeroAllAxis();
					break;
					
				case ButtonFunctions.ZeroX:
					card.PositionX = 0;
					break;
					
				case ButtonFunctions.ZeroY:
					card.PositionY = 0;
					break;
					
				case ButtonFunctions.ZeroZ:
					card.PositionZ = 0;
					break;
					
				case ButtonFunctions.ZeroA:
					card.PositionA = 0;
					break;
					
				case ButtonFunctions.ZeroC:
					card.PositionC = 0;
					break;
					
				case ButtonFunctions.HomeIn:
					card.HomeIn();
					break;
					
				case ButtonFunctions.HomeOut:
					card.HomeOut();
					break;
					
				case ButtonFunctions.StepIn:
					card.StepIn();
					break;
					
				case ButtonFunctions.StepOut:
					card.StepOut();
					break;
					
				case ButtonFunctions.SavePoint:
					card.SavePoint();
					break;
					
				// NextPoint is bound to card.GotoPoint.
				case ButtonFunctions.NextPoint:
					card.GotoPoint();
					break;
					
				case ButtonFunctions.PreviousPoint:
					card.GotoPrevious();
					break;
					
				case ButtonFunctions.ClearPoint:
					card.ClearPoints();
					break;
					
			}
		}

		/// <summary>
		/// Sends one MoveVelocity call per invocation, even when all values are zero. Inputs are
		/// applied in the order left X, left Y, right X, right Y, left trigger, right trigger. A
		/// later nonzero input bound to the same axis replaces an earlier one rather than adding to
		/// it.
		/// </summary>
		public void ProformAxis(Motion2Card card, StickVector left, StickVector right, double leftTrig, double rightTrig)
		{
			double x = 0;
			double y = 0;
			double z = 0;
			double ac = 0;

			// The stick is read only when at least one of its directions is bound.
			if(LeftThumb_X != AxisFunctions.None || LeftThumb_Y != AxisFunctions.None)
			{
				var v = left.CorrectedXY();

				SetSpeed(LeftThumb_X, v.X, ref x, ref y, ref z, ref ac, card.AConnected, card.CPresent);
				SetSpeed(LeftThumb_Y, v.Y, ref x, ref y, ref z, ref ac, card.AConnected, card.CPresent);
			}

			if(RightThumb_X != AxisFunctions.None || RightThumb_Y != AxisFunctions.None)
			{
				var v = right.CorrectedXY();

				SetSpeed(RightThumb_X, v.X, ref x, ref y, ref z, ref ac, card.AConnected, card.CPresent);
				SetSpeed(RightThumb_Y, v.Y, ref x, ref y, ref z, ref ac, card.AConnected, card.CPresent);
			}

			// For example, a trigger bound to Z at 0.8 with scale 100 gives z = 80, and
			// Z_Sensitivity 10 then makes it 800.
			if(LeftTrigger != AxisFunctions.None)
				SetSpeed(LeftTrigger, leftTrig * LeftTriggerScale, ref x, ref y, ref z, ref ac, card.AConnected, card.CPresent);

			if(RightTrigger != AxisFunctions.None)
				SetSpeed(RightTrigger, rightTrig * RightTriggerScale, ref x, ref y, ref z, ref ac, card.AConnected, card.CPresent);

			x *= X_Sensitivity;
			y *= Y_Sensitivity;
			z *= Z_Sensitivity;

			// If neither A nor C is available, ac stays 0 because SetSpeed never writes it.
			if(card.AConnected)
				ac *= A_Sensitivity;

			else if(card.CPresent)
				ac *= C_Sensitivity;

			// The casts truncate toward zero, so 2.9 becomes 2, and checked makes a value outside
			// the long range, or NaN, throw OverflowException.
			card.MoveVelocity(checked((long)x), checked((long)y), checked((long)z), checked((long)ac));
		}

		private void SetSpeed(AxisFunctions axis, double value, ref double x, ref double y, ref double z, ref double ac, bool a, bool c)
		{
			// A zero input leaves its slot untouched, so an idle control cannot cancel another
			// control bound to the same axis.
			if(value == 0) return;

			switch(axis)
			{
				case AxisFunctions.None:
					break;

				case AxisFunctions.X:
					x = value;
					break;

				case AxisFunctions.Y:
					y = value;
					break;

				case AxisFunctions.Z:
					z = value;
					break;

				case AxisFunctions.AC:
					if(a || c)
						ac = value;
					break;
			}
		}

		/// <summary>
		/// Axis velocities are sent before any button action. Buttons are checked in a fixed order,
		/// DPad first and Y last, so several pressed together all run in that order.
		/// </summary>
		public void Process(Motion2Card card, XBoxController controller)
		{
			ProformAxis(card, controller.LeftThumbStick, controller.RightThumbStick, controller.LeftTrigger, controller.RightTrigger);

			if(controller.IsButtonPressed(ButtonFlags.DPadUp))
				ProformButton(card, DPad_Up);

			if(controller.IsButtonPressed(ButtonFlags.DPadDown))
				ProformButton(card, DPad_Down);

			if(controller.IsButtonPressed(ButtonFlags.DPadLeft))
				ProformButton(card, DPad_Left);

			if(controller.IsButtonPressed(ButtonFlags.DPadRight))
				ProformButton(card, DPad_Right);

			if(controller.IsButtonPressed(ButtonFlags.Start))
				ProformButton(card, Start);

			if(controller.IsButtonPressed(ButtonFlags.Back))
				ProformButton(card, Back);

			if(controller.IsButtonPressed(ButtonFlags.LeftThumb))
				ProformButton(card, Left_Thumb);

			if(controller.IsButtonPressed(ButtonFlags.RightThumb))
				ProformButton(card, Right_Thumb);

			if(controller.IsButtonPressed(ButtonFlags.LeftShoulder))
				ProformButton(card, Left_Shoulder);

			if(controller.IsButtonPressed(ButtonFlags.RightShoulder))
				ProformButton(card, Right_Shoulder);

			if(controller.IsButtonPressed(ButtonFlags.A))
				ProformButton(card, A);

			if(controller.IsButtonPressed(ButtonFlags.B))
				ProformButton(card, B);

			if(controller.IsButtonPressed(ButtonFlags.X))
				ProformButton(card, X);

			if(controller.IsButtonPressed(ButtonFlags.Y))
				ProformButton(card, Y);
		}
	}
}
