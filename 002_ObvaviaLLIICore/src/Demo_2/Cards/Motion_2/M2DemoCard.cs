using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Timers;
using Obvavia.LLII_Core.Util;

namespace Obvavia.LLII_Core.Demo_2.Cards.Motion_2
{
    /// <summary>
    /// Demo second-generation motion card without hardware, for a <see cref="Motion2Card"/>: one parse table answers the
    /// card's commands and a timer moves an <see cref="M2StepperDrive"/>. Settings the simulation has no use for are stored
    /// and answered back ("A" acknowledges a setting, as the card does).
    /// </summary>
    public class M2DemoCard : DemoCard
    {
        #region Fields

        private const string ACK = "A";
        /// <summary>
        /// Numbers are read and written with a dot decimal separator whatever the machine's
        /// culture.
        /// </summary>
        private static readonly CultureInfo US = new CultureInfo("en-US");

        private M2StepperDrive _Drive = new M2StepperDrive();
        private Timer _Timer = new Timer(M2Profile.TICK);

        /// <summary>
        /// Stored settings by command and selector ("REVU X", "TTLON 0"), with the answers they start with.
        /// </summary>
        private Dictionary<string, string> _Settings = new Dictionary<string, string>
        {
            { "VER", "1.50" }, { "DESC", "Demo Motion 2" }, { "ID", "1" }, { "SERIAL", "0" }, { "UID", "0" }, { "HWREV", "1" },
            { "PPLUID", "" }, { "CURRENT", "200 100" }, { "USTEP", "16" }, { "RTIME", "1000" }, { "ABCD", "1 0 0 1" },
            { "JOYCENTER", "0 0 0" }, { "JOYSCALE", "1 1" }, { "ENC", "0 0 0" }, { "TEMP", "35 45" }
        };

        /// <summary>
        /// The points stored in the card: ID, X, Y, Z.
        /// </summary>
        private List<int[]> _Points = new List<int[]>();
        private int _NextID = 1;

        #endregion

        #region Constructor

        public M2DemoCard()
        {
            _ParseTable = new List<Parse>
            {
                //Identity
                Entry("TYPE", c => Value(c, () => ((int)_Drive.Type + 200) / 100.0, v => _Drive.Type = (SubType_t)(UnitConvert.Card2SystemType(v) - 200))),
                Entry("STYPE", c => Value(c, () => ((int)_Drive.SubType + 200) / 100.0, v => _Drive.SubType = (SubType_t)(UnitConvert.Card2SystemType(v) - 200))),

                //Position, moves and status
                Entry("P", Pos),
                Entry("ABS", c => Act(() => _Drive.MoveToXYZ(c.Get<int>(0), c.Get<int>(1), c.Get<int>(2)))),
                Entry("ABSZ", c => Act(() => _Drive.MoveToZ(c.Get<int>(0)))),
                Entry("ABSA", c => Act(() => _Drive.MoveToA(c.Get<int>(0)))),
                Entry("REL", c => Act(() => _Drive.MoveByXYZ(c.Get<int>(0), c.Get<int>(1), c.Get<int>(2)))),
                Entry("RELA", c => Act(() => _Drive.MoveByA(c.Get<int>(0)))),
                Entry("VJ", c => Act(() => _Drive.VelocityXYZA_JParams(c.Get<int>(0), c.Get<int>(1), c.Get<int>(2), c.ArgCount() > 3 ? c.Get<int>(3) : 0))),
                Entry("CREEP", Creep),
                Entry("CREEPSPEED", c => Act(() => { foreach (M2Axis a in Axes().Where(a => a.Creeping)) a.TargetVelocity = Math.Sign(a.TargetVelocity) * Math.Abs(c.Get<int>(0)); })),
                Entry("STOP", c => Act(() => { _Drive.Stop(); _Drive.MoveXYZA_Velocity(0, 0, 0, 0); })),
                Entry("STEP", c => Act(() => _Drive.Step(c.ArgCount() > 0 && c[0] == "BACK"))),
                Entry("S", c => _Drive.IsMovingToSend.ToString(US)),
                Entry("LIMITS", c => c.ArgCount() == 0 ? _Drive.LimitsToSend().ToString(US) : Answer(Axes().Take(3).Select(a => (double)(ushort)(a.Percent * ushort.MaxValue)))),
                Entry("PERCENT", c => Answer(Enum.GetValues(typeof(Axis)).Cast<Axis>().Select(_Drive.GetAxisPercent))),
                Entry("LOWL", c => Value(c, () => _Drive.Lowl, v => _Drive.Lowl = (ushort)v)),
                Entry("HIGHL", c => Value(c, () => _Drive.Highl, v => _Drive.Highl = (ushort)v)),

                //Home
                Entry("IN", c => Act(_Drive.HomeIn)),
                Entry("OUT", c => Act(_Drive.HomeOut)),
                Entry("INSET", HomeIn),
                Entry("SET", c => Point(c, () => Motor(_Drive.HomeOutPosition, _Drive.ApplyOffset), p => _Drive.HomeOutPosition = Motor(p, _Drive.RemoveOffset))),
                Entry("OFFSET", c => Point(c, () => _Drive.Offset, p => _Drive.Offset = p)),

                //Stored points
                Entry("PNTADD", c => AddPoint(_Points.Count, c, 0)),
                Entry("PNTINSERT", c => AddPoint(c.Get<int>(0), c, 1)),
                Entry("PNTGET", c => PointAnswer(c.Get<int>(0))),
                Entry("PNTCOUNT", c => _Points.Count.ToString(US) + " " + _Points.Aggregate(17, (hash, p) => unchecked(hash * 31 + PointHash(p))).ToString(US)),
                Entry("PNTMOVE", c => Act(() => { int[] p = _Points[c.Get<int>(0)]; _Points.RemoveAt(c.Get<int>(0)); _Points.Insert(c.Get<int>(1), p); })),
                Entry("PNTDELETE", c => Act(() => _Points.RemoveAt(c.Get<int>(0)))),
                Entry("PNTEDIT", c => Act(() => _Points[c.Get<int>(0)] = new[] { _Points[c.Get<int>(0)][0], c.Get<int>(1), c.Get<int>(2), c.Get<int>(3) })),
                Entry("PNTEDITID", c => Act(() => _Points[_Points.FindIndex(p => p[0] == c.Get<int>(0))] = new[] { c.Get<int>(0), c.Get<int>(1), c.Get<int>(2), c.Get<int>(3) })),
                Entry("PNTCLEAR", c => Act(_Points.Clear)),
                Entry("PNTGOTO", c => Act(() => { int[] p = _Points[c.Get<int>(0)]; _Drive.MoveToXYZ(p[1], p[2], p[3]); })),

                //Speeds and profile
                Entry("TOP", c => Value(c, () => _Drive.Top, v => _Drive.Top = v)),
                Entry("TOPZ", c => Value(c, () => _Drive.TopZ, v => _Drive.TopZ = v)),
                Entry("JTOP", c => Value(c, () => _Drive.JTop, v => _Drive.JTop = v)),
                Entry("JTOPZ", c => Value(c, () => _Drive.JTopZ, v => _Drive.JTopZ = v)),
                Entry("ACC", c => Value(c, () => _Drive.Acc, v => _Drive.Acc = v)),
                Entry("ACCZ", c => Value(c, () => _Drive.AccZ, v => _Drive.AccZ = v)),
                Entry("JACC", c => Value(c, () => _Drive.JAcc, v => _Drive.JAcc = v)),
                Entry("JACCZ", c => Value(c, () => _Drive.JAccZ, v => _Drive.JAccZ = v)),
                Entry("FIRST", c => Value(c, () => _Drive.First, v => _Drive.First = v)),
                Entry("FIRSTZ", c => Value(c, () => _Drive.FirstZ, v => _Drive.FirstZ = v)),
                Entry("JERK", c => Value(c, () => _Drive.Jerk, v => _Drive.Jerk = (byte)v)),
                Entry("JERKZ", c => Value(c, () => _Drive.JerkZ, v => _Drive.JerkZ = (byte)v)),
                Entry("TRAPEZOID", c => Value(c, () => _Drive.Trapezoid ? 1 : 0, v => _Drive.Trapezoid = v != 0)),
                Entry("JSPEED", c => Value(c, () => _Drive.JSpeed, v => _Drive.JSpeed = v)),
                Entry("JSSPEED", c => Value(c, () => _Drive.JSSpeed, v => _Drive.JSSpeed = v)),
                Entry("SETSTEP", c => Value(c, () => _Drive.StepSize, v => _Drive.StepSize = (int)v)),
                Entry("REVS", c => Value(c, () => _Drive.ReverseStep ? 1 : 0, v => _Drive.ReverseStep = v != 0)),

                //Angle, approach and joystick
                Entry("ANGLE", Angle),
                Entry("APPROACH", c => Value(c, () => _Drive.Approach ? 1 : 0, v => _Drive.Approach = v != 0)),
                Entry("NEGANGLES", c => Value(c, () => _Drive.NegAngles ? 1 : 0, v => _Drive.NegAngles = v != 0)),
                Entry("XLEFTR", c => Value(c, () => _Drive.XLR ? 1 : 0, v => _Drive.XLR = v != 0)),
                Entry("JDX", c => Value(c, () => _Drive.JDX ? 1 : 0, v => _Drive.JDX = v != 0)),
                Entry("JDY", c => Value(c, () => _Drive.JDY ? 1 : 0, v => _Drive.JDY = v != 0)),
                Entry("JDZ", c => Value(c, () => _Drive.JDZ ? 1 : 0, v => _Drive.JDZ = v != 0)),
                Entry("PPLMAP", c => Value(c, () => _Drive.PPLMap, v => _Drive.PPLMap = (byte)v)),

                //Objective
                Entry("OBJ", c => Value(c, () => _Drive.Obj, v => _Drive.Obj = (byte)v)),
                Entry("OBJU", c => Act(() => _Drive.ObjLift(true, _Drive.ObjLiftDistance))),
                Entry("OBJD", c => Act(() => _Drive.ObjLift(false, _Drive.ObjLiftDistance))),
                Entry("OBJS", c => Value(c, () => _Drive.ObjectiveChangeSpeed, v => _Drive.ObjectiveChangeSpeed = v)),
                Entry("OBJLIFT", c => Value(c, () => _Drive.ObjLiftDistance, v => _Drive.ObjLiftDistance = (int)v)),
                Entry("OBJDISP", c => Value(c, () => _Drive.ObjDispDistance, v => _Drive.ObjDispDistance = (int)v)),
            };

            //Stored settings: by the command (and an axis letter), and by the command and an index
            foreach (string command in ("VER DESC ID SERIAL UID HWREV PPLTYPE PPLUID PPLSERIAL PPLVER PPLRESET TEMP INTOL OUTTOL " +
                "LIMPOL SSX SSY SSZ SSA VJENABLE REVMU REVU REVM CURRENT RTIME USTEP SCALE AXISTYPE ENC ENCZ JOYDEAD JOYSCALE " +
                "OBJSS OBJSD OBJF OBJCAL OBJ1DESC OBJ2DESC ABCD SAURON1DESC SAURON2DESC SAURON3DESC SAURONSPEED SAURONPOS " +
                "SAURONSTATE SAURONCAL").Split())
                _ParseTable.Add(Entry(command, c => Setting(c, 0)));
            // These commands always take one selector, mostly an index, and are stored under it
            // ("TTLON 0"). The group above takes a selector only when the first argument is an
            // axis letter.
            foreach (string command in ("JOYCENTER JOYRANGE FCAL TTLON TTL TTLINE TTLINF TTLOUTE TTLOUTF TTLOUTT SREMAP LREMAP PTIME " +
                "VREMAP VSLOW VFAST").Split())
                _ParseTable.Add(Entry(command, c => Setting(c, 1)));
        }

        #endregion

        public override void Start()
        {
            _Drive.ResetValues();
            // Timer ticks arrive on thread-pool threads, so the tick must hold the lock on _Drive
            // too.
            _Timer.Elapsed += (sender, e) => { lock (_Drive) _Drive.Tick(); };
            _Timer.Start();
        }

        #region Handlers

        /// <summary>
        /// A parse table entry that runs with the drive held (the timer moves it meanwhile).
        /// </summary>
        private Parse Entry(string command, Parse.CommandDelegate function)
        {
            // Every command takes the same lock as the timer's Tick, so a command never runs in
            // the middle of a tick.
            return new Parse(command, c => { lock (_Drive) return function(c); });
        }

        /// <summary>
        /// A stored setting: "CMD [selectors] value" stores the value, "CMD [selectors] [?]" answers it. The selectors are
        /// the first <paramref name="selectors"/> arguments, or an axis letter X, Y, Z or A first; a setting stored axis by axis
        /// ("USTEP X 32") and asked for all axes ("USTEP") answers the four axes.
        /// </summary>
        private string Setting(Command cmd, int selectors)
        {
            // The length check is needed because string.Contains matches substrings, so without it
            // "XY" would also pass as an axis. A single axis letter first becomes a selector, so
            // "USTEP X 32" is kept under "USTEP X".
            if (selectors == 0 && cmd.ArgCount() > 0 && cmd[0].Length == 1 && "XYZA".Contains(cmd[0]))
                selectors = 1;
            // Empty arguments are dropped, so they count neither as a selector nor as part of the
            // value.
            List<string> args = Enumerable.Range(0, cmd.ArgCount()).Select(i => cmd[i]).Where(a => a != "").ToList();
            string key = string.Join(" ", new[] { cmd.Name.ToUpper() }.Concat(args.Take(selectors)));
            // "?" is dropped from the value, so "REVU X ?" is a query. Several value words are
            // kept together: "CURRENT 300 150" stores "300 150".
            string value = string.Join(" ", args.Skip(selectors).Where(a => a != "?"));
            if (value != "")
            {
                _Settings[key] = value;
                return ACK;
            }
            // A setting stored axis by axis and asked for as a whole answers each axis in turn,
            // and an unset axis falls back to the plain command's value. With "USTEP X 32" stored
            // and "USTEP" at 16, "USTEP" answers "32 16 16 16".
            if (selectors == 0 && "XYZA".Any(a => _Settings.ContainsKey(key + " " + a)))//Set axis by axis, asked for all: each axis
                return string.Join(" ", "XYZA".Select(a => Setting(new Command(key + " " + a), 1)));
            string answer;
            // A key whose selector was never set answers the plain command's value. A command
            // never set at all answers "0".
            if (_Settings.TryGetValue(key, out answer) || _Settings.TryGetValue(cmd.Name.ToUpper(), out answer))
                return answer;
            return "0";
        }

        /// <summary>
        /// A setting of the drive: "CMD value" sets it, "CMD [?]" answers it.
        /// </summary>
        private string Value(Command cmd, Func<double> get, Action<double> set)
        {
            // Only the first argument is read. Narrowing setters truncate, so "JERK 3.9" stores 3.
            if (cmd.ArgCount() == 0 || cmd[0] == "?")
                return get().ToString(US);
            set(cmd.Get<double>(0));
            return ACK;
        }

        /// <summary>
        /// A position of the drive: "CMD x y z" sets it, "CMD [?]" answers it.
        /// </summary>
        private string Point(Command cmd, Func<Position> get, Action<Position> set)
        {
            // Fewer than three numbers answer rather than set, so "SET 1 2" is a query.
            if (cmd.ArgCount() >= 3)
            {
                set(new Position { X = cmd.Get<double>(0), Y = cmd.Get<double>(1), Z = cmd.Get<double>(2) });
                return ACK;
            }
            return Answer(get().ToArray());
        }

        /// <summary>
        /// Numbers as the card answers them, separated by spaces.
        /// </summary>
        private static string Answer(IEnumerable<double> values)
        {
            return string.Join(" ", values.Select(v => v.ToString(US)));
        }

        private IEnumerable<M2Axis> Axes()
        {
            return Enum.GetValues(typeof(Axis)).Cast<Axis>().Select(_Drive.GetAxis);
        }

        /// <summary>
        /// Runs a move or an action and acknowledges it.
        /// </summary>
        private string Act(Action action)
        {
            action();
            return ACK;
        }

        /// <summary>
        /// "P [?]": X Y Z A; "P x y z [a]": sets the position.
        /// </summary>
        private string Pos(Command cmd)
        {
            // Fewer than three arguments give an answer. A set gives the arguments to the axes in
            // the order of the Axis values, at most four.
            if (cmd.ArgCount() < 3)
                return Answer(Enum.GetValues(typeof(Axis)).Cast<Axis>().Select(a => _Drive.ApplyReverseIfNeeded(a, _Drive.GetPosition(a))));
            for (int i = 0; i < Math.Min(cmd.ArgCount(), 4); i++)
                _Drive.SetPosition((Axis)i, cmd.Get<int>(i));
            return ACK;
        }

        /// <summary>
        /// "CREEP axis distance speed": moves one axis (0 X … 3 A) by the distance at the speed (steps per second);
        /// "CREEP": the distance left.
        /// </summary>
        private string Creep(Command cmd)
        {
            if (cmd.ArgCount() < 3)
                return Axes().Sum(a => a.CreepRemaining).ToString(US);
            int[] velocity = new int[4];
            // The distance gives the direction and the speed gives the size. "CREEP 2 -500 300"
            // sets axis 2 to -300 and the others to 0. An axis number outside 0 to 3 throws before
            // the drive is touched.
            velocity[cmd.Get<int>(0)] = Math.Sign(cmd.Get<int>(1)) * Math.Abs(cmd.Get<int>(2));
            _Drive.VelocityXYZA_NormParams(velocity[0], velocity[1], velocity[2], velocity[3]);
            _Drive.GetAxis((Axis)cmd.Get<int>(0)).Creep(cmd.Get<int>(1));
            return ACK;
        }

        /// <summary>
        /// "INSET": 1 for a fixed home in, 0 for a dynamic one; "INSET 0|1|2" dynamic, fixed here, fixed where it is;
        /// "INSET ?" the home in position; "INSET x y z" fixes it there (positions as P reads them).
        /// </summary>
        private string HomeIn(Command cmd)
        {
            if (cmd.ArgCount() == 0)
                return _Drive.DynHome ? "0" : "1";
            if (cmd.ArgCount() == 1 && cmd[0] != "?")
            {
                // "1" fixes home in at the current raw position. "2", or any other single argument
                // except "0" and "?", fixes it where it already is.
                _Drive.DynHome = cmd[0] == "0";
                if (cmd[0] == "1")
                    _Drive.HomeInPosition = _Drive.GetCurrentPositionRaw();
                return ACK;
            }
            // Giving coordinates makes home in fixed; a query leaves the mode as it is.
            _Drive.DynHome &= cmd.ArgCount() < 3;
            return Point(cmd, () => Motor(_Drive.HomeInPosition, _Drive.ApplyOffset), p => _Drive.HomeInPosition = Motor(p, _Drive.RemoveOffset));
        }

        /// <summary>
        /// A home position between the motors' steps, where the drive keeps it, and the position the card reads (P).
        /// </summary>
        private static Position Motor(Position p, Func<Axis, int, int> offset)
        {
            // Coordinates are truncated to whole steps (12.7 becomes 12) before the offset
            // function is applied.
            return new Position { X = offset(Axis.X, (int)p.X), Y = offset(Axis.Y, (int)p.Y), Z = offset(Axis.Z, (int)p.Z) };
        }

        /// <summary>
        /// "ANGLE [?]": the approach angle; "ANGLE n": sets it (auto angle off); "ANGLE A [0|1]": auto angle on / on or off;
        /// "ANGLE A ?": auto angle; the sensor calibration and adjustment ("ANGLE C|S …") are stored.
        /// </summary>
        private string Angle(Command cmd)
        {
            double angle;
            if (cmd.ArgCount() == 0 || cmd[0] == "?")
                return _Drive.AngleDegrees.ToString(US);
            // A number first sets the angle. Any first word other than "A" is stored as a setting
            // under that word, so "ANGLE C 5" is stored under "ANGLE C".
            if (double.TryParse(cmd[0], NumberStyles.Float, US, out angle))
            {
                _Drive.OverrideAngleDegrees = angle;
                _Drive.AutoAngle = false;
                return ACK;
            }
            if (cmd[0] != "A")
                return Setting(cmd, 1);
            if (cmd.ArgCount() > 1 && cmd[1] == "?")
                return _Drive.AutoAngle ? "1" : "0";
            // "ANGLE A" alone, or with any value except "0", turns auto angle on.
            _Drive.AutoAngle = cmd.ArgCount() == 1 || cmd[1] != "0";
            return ACK;
        }

        /// <summary>
        /// "PNTADD [x y z]" / "PNTINSERT i x y z": stores a point (where the card is when no position is given).
        /// </summary>
        /// <returns>index id hash</returns>
        private string AddPoint(int index, Command cmd, int first)
        {
            // Taken even when coordinates are given. With no coordinates, or fewer than three, the
            // point is stored at the current position.
            Position p = _Drive.GetCurrentPosition();
            if (cmd.ArgCount() >= first + 3)
                p = new Position { X = cmd.Get<double>(first), Y = cmd.Get<double>(first + 1), Z = cmd.Get<double>(first + 2) };
            // Ids start at 1 and only grow, so the id of a deleted or cleared point is never
            // handed out again. The coordinates are truncated to whole numbers.
            int[] point = new[] { _NextID++, (int)p.X, (int)p.Y, (int)p.Z };
            _Points.Insert(index, point);
            string id = point[0].ToString(US), at = index.ToString(US);
            // The answer is index, id, hash in that order; Motion2Card.AddPoint reads the index
            // first and the id second.
            return string.Join(" ", at, id, PointHash(point).ToString(US));
        }

        /// <summary>
        /// "PNTGET i": id x y z hash.
        /// </summary>
        private string PointAnswer(int index)
        {
            int[] p = _Points[index];
            // The answer is id x y z hash; an index outside the list throws.
            return string.Join(" ", p[0], p[1], p[2], p[3], PointHash(p).ToString(US));
        }

        /// <summary>
        /// The hash the card gives a point, as <see cref="M2Point.Hash"/>.
        /// </summary>
        private static int PointHash(int[] point)
        {
            return new M2Point(point[0], point[1], point[2], point[3]).Hash;
        }

        #endregion
    }
}
