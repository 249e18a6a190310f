/*
 * Draws an on-screen joystick and turns mouse drags into a deflection that other code reads
 * through X() and Y(). A DispatcherTimer calls Tick every 20 ms on the UI thread. Tick reads the
 * pointer through PositionFromMouse, passes the offset from the centre to JoyDeflection with a
 * maximum of 25, and keeps the adjusted result. It then redraws the shaft with DrawShaft and moves
 * the Knob element to the tip. The shaft's fill is a gradient whose stops come from
 * ColorFromAngle, rotated to follow the stick's angle.
 */
using PrivoNex.Util;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_Joy.xaml
    /// </summary>
    public partial class uC_Joy : UserControl
    {
        /// <summary>
        /// Centre of the stick in mainCanvas coordinates; mouse offsets, the shaft base and the
        /// knob position are all measured from here.
        /// </summary>
        private const double X_Centre = 50;
        private const double Y_Centre = 50;

        private double X_Now;
        private double Y_Now;
        private DispatcherTimer Timer = new DispatcherTimer();

        /// <summary>
        /// Passed to JoyDeflection as MaxDeflect on every tick.
        /// </summary>
        private const double MaxDef = 25;
        /// <summary>
        /// MouseIn follows the enter and leave events; MouseHeld is true while a press that began
        /// inside is still down.
        /// </summary>
        private bool MouseIn;
        private bool MouseHeld;
        private bool MouseHold;

        /// <summary>
        /// Radii of the shaft's rounded base at the centre and of its narrower end at the knob,
        /// used by DrawShaft.
        /// </summary>
        private const double SRb = 14;
        private const double SRk = 7;

        /// <summary>
        /// Last deflection read back after JoyDeflection.Calculate, with X positive to the right
        /// and Y positive upwards; returned by X() and Y().
        /// </summary>
        private double XDef;
        private double YDef;

        private bool XEnabled = true;
        private bool YEnabled = true;

        /// <summary>
        /// Whether the previous tick saw the pointer inside with the left button up.
        /// </summary>
        private bool _LastLeftUnpressedInside;

        /// <summary>
        /// Twenty shades indexed by ColorFromAngle.
        /// </summary>
        private Color[] colours = new Color[20];

        public uC_Joy()
        {
            InitializeComponent();
            // A DispatcherTimer raises Tick on the UI thread, so Tick can read the mouse and
            // change elements directly.
            Timer.Interval = TimeSpan.FromMilliseconds(20);
            Timer.Tick += Timer_Tick;
            Timer.Start();
            _LastLeftUnpressedInside = false;

            colours[0] = Color.FromRgb(0xFF, 0xFF, 0xFF);
            colours[1] = Color.FromRgb(0xED, 0xED, 0xED);
            colours[2] = Color.FromRgb(0xDC, 0xDC, 0xDC);
            colours[3] = Color.FromRgb(0xD5, 0xD5, 0xD5);
            colours[4] = Color.FromRgb(0xCE, 0xCE, 0xCE);
            colours[5] = Color.FromRgb(0xC1, 0xC1, 0xC1);
            colours[6] = Color.FromRgb(0xB4, 0xB4, 0xB4);
            colours[7] = Color.FromRgb(0xA7, 0xA7, 0xA7);
            colours[8] = Color.FromRgb(0x9A, 0x9A, 0x9A);
            colours[9] = Color.FromRgb(0x8C, 0x8C, 0x8C);
            colours[10] = Color.FromRgb(0x7F, 0x7F, 0x7F);
            colours[11] = Color.FromRgb(0x71, 0x71, 0x71);
            colours[12] = Color.FromRgb(0x64, 0x64, 0x64);
            colours[13] = Color.FromRgb(0x5F, 0x5F, 0x5F);
            colours[14] = Color.FromRgb(0x5A, 0x5A, 0x5A);
            colours[15] = Color.FromRgb(0x55, 0x55, 0x55);
            colours[16] = Color.FromRgb(0x50, 0x50, 0x50);
            colours[17] = Color.FromRgb(0x4E, 0x4E, 0x4E);
            colours[18] = Color.FromRgb(0x4B, 0x4B, 0x4B);
            colours[19] = Color.FromRgb(0x46, 0x46, 0x46);
        }

        public double X()
        {
            return XDef;
        }

        public double Y()
        {
            return YDef;
        }

        public bool Hold
        {
            get
            {
                return this.MouseHold;
            }
            set
            {
                this.MouseHold = value;
            }
        }

        /// <summary>
        /// Disabling an axis hides its arrows and makes PositionFromMouse force that axis to 0
        /// while dragging.
        /// </summary>
        public bool XAxisEnabled
        {
            get
            {
                return XEnabled;
            }
            set
            {
                XEnabled = value;
                if (XEnabled)
                {
                    arrowLeft.Visibility = Visibility.Visible;
                    arrowRight.Visibility = Visibility.Visible;
                }
                else
                {
                    arrowLeft.Visibility = Visibility.Hidden;
                    arrowRight.Visibility = Visibility.Hidden;
                }
            }
        }

        public bool YAxisEnabled
        {
            get
            {
                return YEnabled;
            }
            set
            {
                YEnabled = value;
                if (YEnabled)
                {
                    arrowUp.Visibility = Visibility.Visible;
                    arrowDown.Visibility = Visibility.Visible;
                }
                else
                {
                    arrowUp.Visibility = Visibility.Hidden;
                    arrowDown.Visibility = Visibility.Hidden;
                }
            }
        }

        public void SetLabel(string val)
        {
            lblInfo.Content = val;
        }

        /// <summary>
        /// Builds the shaft as one Path. It runs as a half-circle arc of radius SRb around the
        /// centre from A to B, then straight lines to C and D at the knob offset (x, y) in screen
        /// coordinates, and back to A. The outline therefore narrows from 2*SRb to 2*SRk wide. A
        /// and B, and likewise C and D, lie opposite each other along the direction angle - 90. The
        /// canvas is cleared first so only the latest shaft shows.
        /// </summary>
        private void DrawShaft(double x, double y, double angle)
        {
            Point A, B, C, D;
            A = new Point();
            B = new Point();
            C = new Point();
            D = new Point();
            angle -= 90;

            A.X = -SRb * Math.Cos(UnitConvert.degToRad(angle));
            A.Y = SRb * Math.Sin(UnitConvert.degToRad(angle));

            B.X = -1 * A.X;
            B.Y = -1 * A.Y;

            D.X = -SRk * Math.Cos(UnitConvert.degToRad(angle));
            D.Y = SRk * Math.Sin(UnitConvert.degToRad(angle));

            C.X = -1 * D.X;
            C.Y = -1 * D.Y;

            A.X += X_Centre;
            A.Y += Y_Centre;

            B.X += X_Centre;
            B.Y += Y_Centre;

            C.X += X_Centre + x;
            C.Y += Y_Centre + y;

            D.X += X_Centre + x;
            D.Y += Y_Centre + y;

            System.Windows.Shapes.Path P = new System.Windows.Shapes.Path();
            PathFigure Fig = new PathFigure();
            PathGeometry Geom = new PathGeometry();
            LinearGradientBrush LGB = new LinearGradientBrush();
            RotateTransform RT;

            Fig.StartPoint = A;

            ArcSegment AS = new ArcSegment(B, new Size(SRb, SRb), 0, true, SweepDirection.Counterclockwise, true);
            Fig.Segments.Add(AS);

            Fig.Segments.Add(new LineSegment(C, true));
            Fig.Segments.Add(new LineSegment(D, true));

            Fig.Segments.Add(new LineSegment(A, true));

            Geom.Figures.Add(Fig);

            LGB.StartPoint = new Point(0, 0.5);
            LGB.EndPoint = new Point(1, 0.5);

            // Twenty stops at offsets 0 to 0.95, each 9 degrees further round, cover 180 degrees
            // starting at angle. For example, GetAngle 90 gives angle 0 and stops for 0, 9, ...,
            // 171 degrees. ColorFromAngle maps these to indices 10 up to 19, then 19 back down to
            // 10.
            float ofs = 0;
            double ang = angle;
            if (ang < 0)
            {
                ang += 360.0;
            }
            for (int i = 0; i < 20; i++)
            {
                LGB.GradientStops.Add(new GradientStop(ColorFromAngle(ang), ofs));
                ang += 9;
                if (ang >= 360)
                {
                    ang -= 360;
                }
                ofs += 0.05f;
            }

            // Rotating the brush by -angle about its own centre turns the horizontal gradient to
            // follow the shaft.
            RT = new RotateTransform();
            RT.Angle = -angle;
            RT.CenterX = 0.5;
            RT.CenterY = 0.5;

            LGB.RelativeTransform = RT;

            P.Fill = LGB;
            P.Data = Geom;

            shaftCanvas.Children.Clear();
            shaftCanvas.Children.Add(P);
        }

        /// <summary>
        /// Maps an angle in [0, 360) to one of twenty 9-degree bands mirrored about the 90/270
        /// line. Index 0 covers 261 to 279 and index 19 covers 81 to 99, and mirror angles share an
        /// index; for example, 100 and 80 both give 18. Angles outside [0, 360) fall through to
        /// colours[5].
        /// </summary>
        private Color ColorFromAngle(double angle)
        {
            if (((angle >= 270) && (angle < 279)) || ((angle >= 261) && (angle < 270)))
            {
                return colours[0];
            }
            else if (((angle >= 279) && (angle < 288)) || ((angle >= 252) && (angle < 261)))
            {
                return colours[1];
            }
            else if (((angle >= 288) && (angle < 297)) || ((angle >= 243) && (angle < 252)))
            {
                return colours[2];
            }
            else if (((angle >= 297) && (angle < 306)) || ((angle >= 234) && (angle < 243)))
            {
                return colours[3];
            }
            else if (((angle >= 306) && (angle < 315)) || ((angle >= 225) && (angle < 234)))
            {
                return colours[4];
            }
            else if (((angle >= 315) && (angle < 324)) || ((angle >= 216) && (angle < 225)))
            {
                return colours[5];
            }
            else if (((angle >= 324) && (angle < 333)) || ((angle >= 207) && (angle < 216)))
            {
                return colours[6];
            }
            else if (((angle >= 333) && (angle < 342)) || ((angle >= 198) && (angle < 207)))
            {
                return colours[7];
            }
            else if (((angle >= 342) && (angle < 351)) || ((angle >= 189) && (angle < 198)))
            {
                return colours[8];
            }
            else if (((angle >= 351) && (angle < 360)) || ((angle >= 180) && (angle < 189)))
            {
                return colours[9];
            }
            else if (((angle >= 0) && (angle < 9)) || ((angle >= 171) && (angle < 180)))
            {
                return colours[10];
            }
            else if (((angle >= 9) && (angle < 18)) || ((angle >= 162) && (angle < 171)))
            {
                return colours[11];
            }
            else if (((angle >= 18) && (angle < 27)) || ((angle >= 153) && (angle < 162)))
            {
                return colours[12];
            }
            else if (((angle >= 27) && (angle < 36)) || ((angle >= 144) && (angle < 153)))
            {
                return colours[13];
            }
            else if (((angle >= 36) && (angle < 45)) || ((angle >= 135) && (angle < 144)))
            {
                return colours[14];
            }
            else if (((angle >= 45) && (angle < 54)) || ((angle >= 126) && (angle < 135)))
            {
                return colours[15];
            }
            else if (((angle >= 54) && (angle < 63)) || ((angle >= 117) && (angle < 126)))
            {
                return colours[16];
            }
            else if (((angle >= 63) && (angle < 72)) || ((angle >= 108) && (angle < 117)))
            {
                return colours[17];
            }
            else if (((angle >= 72) && (angle < 81)) || ((angle >= 99) && (angle < 108)))
            {
                return colours[18];
            }
            else if (((angle >= 81) && (angle < 90)) || ((angle >= 90) && (angle < 99)))
            {
                return colours[19];
            }

            return colours[5];
        }

        /// <summary>
        /// Stopping during the work and restarting afterwards makes the 20 ms wait count from the
        /// end of Tick, so ticks cannot pile up if one runs long.
        /// </summary>
        private void Timer_Tick(Object sender, EventArgs e)
        {
            Timer.Stop();

            Tick();

            Timer.Start();
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            MouseIn = true;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            MouseIn = false;
        }

        /// <summary>
        /// On each tick a press starts holding only if the last tick saw the pointer inside and
        /// unpressed and it is still inside. A drag that begins outside and slides in therefore
        /// never grabs the stick. While held, the pointer is tracked even outside the control, and
        /// not holding resets the offset to 0.
        /// </summary>
        private void PositionFromMouse()
        {
            Point P;
            bool LeftPressed;

            LeftPressed = Mouse.LeftButton == MouseButtonState.Pressed;

            if (!MouseHeld)
            {
                if ((MouseIn && _LastLeftUnpressedInside) && LeftPressed)
                {
                    MouseHeld = true;
                }
            }

            if (MouseHeld)
            {
                if (!LeftPressed)
                {
                    MouseHeld = false;
                    if (!MouseHold)
                    {
                        X_Now = 0;
                        Y_Now = 0;
                    }
                }
                else
                {
                    P = MouseHelper.GetPosition(mainCanvas);
                    if (XEnabled)
                    {
                        X_Now = P.X - X_Centre;
                    }
                    else
                    {
                        X_Now = 0;
                    }
                    if (YEnabled)
                    {
                        // Screen Y grows downwards, so it is negated to make up positive. For
                        // example, a pointer at (70, 30) gives X_Now 20 and Y_Now 20.
                        Y_Now = -(P.Y - Y_Centre);
                    }
                    else
                    {
                        Y_Now = 0;
                    }
                }
            }
            else
            {
                X_Now = 0;
                Y_Now = 0;
            }

            // Recorded after the checks above so the next tick can tell a fresh press inside from
            // a button already down when the pointer entered.
            _LastLeftUnpressedInside = MouseIn && !LeftPressed;
        }

        /// <summary>
        /// A new JoyDeflection is made on every tick. The coordinates read back after Calculate
        /// replace the raw mouse offset, both for drawing and for X() and Y().
        /// </summary>
        private void Tick()
        {
            JoyDeflection Def;
            Def = new JoyDeflection();

            Def.MaxDeflect = MaxDef;

            PositionFromMouse();

            Def.XCoord = X_Now;
            Def.YCoord = Y_Now;

            Def.Calculate();
            X_Now = Def.XCoord;
            Y_Now = Def.YCoord;
            XDef = X_Now;
            YDef = Y_Now;
            // Y is negated back to screen direction for drawing; the angle comes from
            // JoyDeflection.
            DrawShaft(X_Now, -Y_Now, Def.GetAngle());

            // Subtracting half of KnobRad.Height centres the knob on the tip, with Height used for
            // both axes. For example, X_Now 20 and a height of 16 give Left 62, and Y_Now 20 gives
            // Top 22.
            Knob.SetValue(Canvas.LeftProperty, (X_Now - KnobRad.Height / 2) + X_Centre);
            Knob.SetValue(Canvas.TopProperty, (-Y_Now - KnobRad.Height / 2) + Y_Centre);
        }
    }
}
