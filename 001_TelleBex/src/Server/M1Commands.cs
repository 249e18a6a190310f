/*
 * Maps text command names to handlers that read, write or trigger operations on a MotionCard.
 * GetTable builds the name-to-delegate dictionary. Each handler is a one-line call to a helper
 * imported statically from the server's Command utility, passing the CommandData with a getter, a
 * setter or an action on the card. Handlers given both a getter and a setter expose read-write
 * properties, those given only a getter expose read-only status, and Action or ActionMulti
 * handlers call card methods such as homing, moving or storing points. The Multi variants are
 * given a value count, which is three at every call site here.
 */
using System;
using System.Collections.Generic;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using Obvavia.LLII_Server;

using static Obvavia.LLII_Server.Util.Command;

namespace TelleBex.Server
{
    public static partial class M1Commands
    {
        /// <summary>
        /// Builds a new dictionary on every call, so a caller that changes the returned table does
        /// not affect other callers. Keys use the default string comparer, so lookup is ordinal and
        /// case-sensitive: "POS" matches but "pos" does not. Adding a command needs both an entry
        /// here and a handler method in this partial class.
        /// </summary>
        public static Dictionary<string, Obvavia.LLII_Server.CommandTable.CommandDelegate> GetTable()
        {
            // The collection initializer calls Add for each entry, so a repeated key throws
            // ArgumentException when the table is built instead of replacing the earlier handler.
            return new Dictionary<string, Obvavia.LLII_Server.CommandTable.CommandDelegate>()
            {
                { "V", Volatile },
                { "TYPE", Type },
                { "SUBTYPE", SubType },
                { "DESC", Description },

                { "POS", Position },
                { "RPOS", RawPosition},
                { "POSX", PositionX },
                { "POSY", PositionY },
                { "POSZ", PositionZ },
                { "POSA", PositionA },
                { "POSC", PositionC },

                { "RX", RX},
                { "RY", RY},
                { "RZ", RZ},
                { "RC", RC},

                { "ACC", Acceleration },
                { "JACC", JAcceleration },
                { "JSPEED", JSpeed },
                { "JSSPEED", JSSpeed },
                { "FIRST", First },
                { "TOP", TopSpeed },
                { "MODE", Mode },
                { "LOWL", Lowl },
                { "HIGH", Highl },
                { "OFFSET", Offset },
                { "FHIN", FixedHomeIn },
                { "STEPSIZE", StepSize },

                { "RCURRENT", RunCurrent },
                { "SCURRENT", StandbyCurrent },

                { "XRES", XResistive },
                { "YRES", YResistive },
                { "ZRES", ZResistive },
                { "ARES", AResistive },
                { "CRES", CResistive },
                { "PPLMAP", PPL },

                //XYZ approach functions
                { "ANGLE", ApproachAngle },
                { "ANGLERAD", ApproachAngleRad },
                { "AADJUST", AngleAdjust },
                { "APPROACH", ApproachEnable },
                { "AUTOANGLE", AutoAngle },
                //Sample approach XYZ stepsize
                { "SSX", StepSizeX },
                { "SSY", StepSizeY },
                { "SSZ", StepSizeZ },
                //Objective Functions
                { "OBJLIFT1", ObjLift1 },
                { "OBJLIFT2", ObjLift2 },
                { "OBJF", ObjectiveFollow },
                { "OBJS", ObjChangeSpeed },
                { "OBJ", Objective },
                { "OBJSTRING", ObjectiveString },
                { "OBJ1DESC", Obj1Desc },
                { "OBJ2DESC", Obj2Desc },

                { "LIMITS", Limits},
                { "MOVING", IsMoving },

                //Follow Functions
                { "FOLENABLE", LLFollowEnable },
                { "FOLIGNZ", FollowIgnoreZ },
                { "FOLZONLY", FollowZOnly },

                { "XPER", XPercent },
                { "YPER", YPercent },
                { "ZPER", ZPercent },
                { "APER", APercent },
                { "CPER", CPercent },

                { "ZFOLLOW", ZeroFollow },
                { "ZCAL", ZCalibrate },
                { "HOUT", HomeOut },
                { "SETHOUTPOS", SetHomeOutPosition },
                { "HIN", HomeIn },
                { "STEPIN", StepIn },
                { "STEPOUT", StepOut },
                { "SAVE", SavePoint },
                { "GOTONXT", GotoPoint },
                { "CLEAR", ClearPoints },
                { "STOP", Stop },
                { "ZERO", ZeroAllAxis },
                { "ZEROC", ZeroCondensor},

                { "ABSRAW", MoveAbsoluteRaw },
                { "ABS", MoveAbsolute },
                { "ABSA", MoveAbsoluteApproach },
                { "RELRAW", MoveRelativeRaw },
                { "REL", MoveRelative },
                { "RELA", MoveRelativeApproach },
                { "VEL", MoveVelocity },
                { "CREEPSPEED", CreepSpeed },
                { "CREEPDIST", CreepDistance },

                { "ZSCALE", ZScale },

                { "UUX", UUX},
                { "UUY", UUY},
                { "UUZ", UUZ},
                { "UUC", UUC},
                
                { "TTLA", TTLA}
            };
        }

        /// <summary>
        /// Type is exchanged as a ushort, so the setter can only receive values from 0 to 65535.
        /// </summary>
        private static string Type(CommandData data)
            => GetSet<MotionCard, ushort>(data, c => c.Type, (c, v) => c.Type = v);

        /// <summary>
        /// SubType uses the same ushort exchange as Type but writes a separate property.
        /// </summary>
        private static string SubType(CommandData data)
            => GetSet<MotionCard, ushort>(data, c => c.SubType, (c, v) => c.SubType = v);
        /// <summary>
        /// Description is exchanged as a string, so no numeric conversion applies on the way in or
        /// out.
        /// </summary>
        private static string Description(CommandData data)
            => GetSet<MotionCard, string>(data, c => c.Description, (c, v) => c.Description = v);

        /// <summary>
        /// Exchanges the position as three doubles. The getter flattens c.Position with ToArray,
        /// and the setter rebuilds a position from the incoming array with ToPosition. The value
        /// count handed to GetSetMulti is 3.
        /// </summary>
        private static string Position(CommandData data)
            => GetSetMulti<MotionCard, double>(data, 3, c => c.Position.ToArray(), (c, v) => c.Position = v.ToPosition());
        /// <summary>
        /// Uses the same three-value exchange as Position, but on the separate RawPosition
        /// property.
        /// </summary>
        private static string RawPosition(CommandData data)
            => GetSetMulti<MotionCard, double>(data, 3, c => c.RawPosition.ToArray(), (c, v) => c.RawPosition = v.ToPosition());

        /// <summary>
        /// Each single-axis handler reads or writes one double directly on the card, unlike POS,
        /// which moves three values through ToArray and ToPosition.
        /// </summary>
        private static string PositionX(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.PositionX, (c, v) => c.PositionX = v);
        private static string PositionY(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.PositionY, (c, v) => c.PositionY = v);
        private static string PositionZ(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.PositionZ, (c, v) => c.PositionZ = v);
        private static string PositionA(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.PositionA, (c, v) => c.PositionA = v);
        private static string PositionC(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.PositionC, (c, v) => c.PositionC = v);
        /// <summary>
        /// RX through RC are boolean flags exchanged through GetSetBool rather than the generic
        /// GetSet.
        /// </summary>
        private static string RX(CommandData data)
            => GetSetBool<MotionCard>(data, c => c.RX, (c, v) => c.RX = v);
        private static string RY(CommandData data)
            => GetSetBool<MotionCard>(data, c => c.RY, (c, v) => c.RY = v);
        private static string RZ(CommandData data)
            => GetSetBool<MotionCard>(data, c => c.RZ, (c, v) => c.RZ = v);
        private static string RC(CommandData data)
            => GetSetBool<MotionCard>(data, c => c.RC, (c, v) => c.RC = v);
        
        /// <summary>
        /// The motion parameters from Acceleration down to Highl are all ushort, so each holds 0 to
        /// 65535 and cannot be negative or fractional.
        /// </summary>
        private static string Acceleration(CommandData data)
            => GetSet<MotionCard, ushort>(data, c => c.Acceleration, (c, v) => c.Acceleration = v);
        private static string JAcceleration(CommandData data)
            => GetSet<MotionCard, ushort>(data, c => c.JAcc, (c, v) => c.JAcc = v);
        private static string JSpeed(CommandData data)
            => GetSet<MotionCard, ushort>(data, c => c.JSpeed, (c, v) => c.JSpeed = v);
        private static string JSSpeed(CommandData data)
            => GetSet<MotionCard, ushort>(data, c => c.JSSpeed, (c, v) => c.JSSpeed = v);
        private static string First(CommandData data)
            => GetSet<MotionCard, ushort>(data, c => c.First, (c, v) => c.First = v);
        private static string TopSpeed(CommandData data)
            => GetSet<MotionCard, ushort>(data, c => c.TopSpeed, (c, v) => c.TopSpeed = v);
        private static string Mode(CommandData data)
            => GetSet<MotionCard, ushort>(data, c => c.Mode, (c, v) => c.Mode = v);
        private static string Lowl(CommandData data)
            => GetSet<MotionCard, ushort>(data, c => c.Lowl, (c, v) => c.Lowl = v);
        private static string Highl(CommandData data)
            => GetSet<MotionCard, ushort>(data, c => c.Highl, (c, v) => c.Highl = v);
        /// <summary>
        /// Offset uses the same three-value conversion as Position, flattening with ToArray and
        /// rebuilding with ToPosition.
        /// </summary>
        private static string Offset(CommandData data)
            => GetSetMulti<MotionCard, double>(data, 3, c => (c.Offset).ToArray(), (c, v) => c.Offset = v.ToPosition());
        /// <summary>
        /// FixedHomeIn is a boolean flag, unlike the ushort parameters around it.
        /// </summary>
        private static string FixedHomeIn(CommandData data)
            => GetSetBool<MotionCard>(data, c => c.FixedHomeIn, (c, v) => c.FixedHomeIn = v);
        /// <summary>
        /// StepSize is a double, so it accepts fractional values, unlike the ushort parameters
        /// above it.
        /// </summary>
        private static string StepSize(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.StepSize, (c, v) => c.StepSize = v);

        /// <summary>
        /// The setter copies Current into a local, changes Run, then assigns the whole value back.
        /// This routes the change through the property setter and carries the Standby value over
        /// unchanged. Run is a byte, so it holds 0 to 255.
        /// </summary>
        private static string RunCurrent(CommandData data)
            => GetSet<MotionCard, byte>(data, c => c.Current.Run, (c, v) => { var a = c.Current; a.Run = v; c.Current = a; });
        /// <summary>
        /// Mirrors RunCurrent: only Standby changes, and Run is kept from the copy taken before the
        /// assignment.
        /// </summary>
        private static string StandbyCurrent(CommandData data)
            => GetSet<MotionCard, byte>(data, c => c.Current.Standby, (c, v) => { var a = c.Current; a.Standby = v; c.Current = a; });

        /// <summary>
        /// The resistive flags are given only a getter, so these commands report state and offer no
        /// way to set it.
        /// </summary>
        private static string XResistive(CommandData data)
            => GetBool<MotionCard>(data, c => c.XResistive);
        private static string YResistive(CommandData data)
            => GetBool<MotionCard>(data, c => c.YResistive);
        private static string ZResistive(CommandData data)
            => GetBool<MotionCard>(data, c => c.ZResistive);
        private static string AResistive(CommandData data)
            => GetBool<MotionCard>(data, c => c.AResistive);
        private static string CResistive(CommandData data)
            => GetBool<MotionCard>(data, c => c.CResistive);
        /// <summary>
        /// PPL is read-write as a ushort, unlike the read-only resistive flags registered just
        /// before it in the table.
        /// </summary>
        private static string PPL(CommandData data)
            => GetSet<MotionCard, ushort>(data, c => c.PPL, (c, v) => c.PPL = v);

        //Approach
        private static string ApproachAngle(CommandData data)
                => GetSet<MotionCard, double>(data, c => c.ApproachAngle, (c, v) => c.ApproachAngle = v);
        /// <summary>
        /// ApproachAngle and ApproachAngleRad are separate read-write properties. This handler
        /// passes the value straight to ApproachAngleRad and does no unit conversion itself.
        /// </summary>
        private static string ApproachAngleRad(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.ApproachAngleRad, (c, v) => c.ApproachAngleRad = v);
        /// <summary>
        /// AngleAdjust is a ushort, so negative adjustments cannot be expressed through this
        /// command.
        /// </summary>
        private static string AngleAdjust(CommandData data)
            => GetSet<MotionCard, ushort>(data, c => c.AngleAdjust, (c, v) => c.AngleAdjust = v);
        /// <summary>
        /// ApproachEnable and AutoAngle are boolean flags exchanged through GetSetBool.
        /// </summary>
        private static string ApproachEnable(CommandData data)
            => GetSetBool<MotionCard>(data, c => c.ApproachEnable, (c, v) => c.ApproachEnable = v);
        private static string AutoAngle(CommandData data)
            => GetSetBool<MotionCard>(data, c => c.AutoAngle, (c, v) => c.AutoAngle = v);
        //Sample Approach StepSize
        private static string StepSizeX(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.StepSizeX, (c, v) => c.StepSizeX = v);
        /// <summary>
        /// StepSizeY and StepSizeZ follow the StepSizeX pattern, each a read-write double for one
        /// axis.
        /// </summary>
        private static string StepSizeY(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.StepSizeY, (c, v) => c.StepSizeY = v);
        private static string StepSizeZ(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.StepSizeZ, (c, v) => c.StepSizeZ = v);

        //Objective Functions
        private static string ObjLift1(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.ObjLift1, (c, v) => c.ObjLift1 = v);
        /// <summary>
        /// ObjLift1 and ObjLift2 are independent doubles, each read and written on its own.
        /// </summary>
        private static string ObjLift2(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.ObjLift2, (c, v) => c.ObjLift2 = v);
        /// <summary>
        /// ObjectiveFollow is a boolean flag, unlike the numeric lift values around it.
        /// </summary>
        private static string ObjectiveFollow(CommandData data)
            => GetSetBool<MotionCard>(data, c => c.ObjectiveFollow, (c, v) => c.ObjectiveFollow = v);
        /// <summary>
        /// ObjChangeSpeed is a double, unlike the ushort speed settings registered under JSPEED and
        /// TOP.
        /// </summary>
        private static string ObjChangeSpeed(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.ObjChangeSpeed, (c, v) => c.ObjChangeSpeed = v);

        /// <summary>
        /// Objective and the three string handlers below are given only a getter, so the selected
        /// objective and its descriptions can be reported but not changed through these commands.
        /// Objective is a short, so it can carry negative values.
        /// </summary>
        private static string Objective(CommandData data)
            => Get<MotionCard, short>(data, c => c.Objective);
        private static string ObjectiveString(CommandData data)
            => Get<MotionCard, string>(data, c => c.ObjectiveString);
        private static string Obj1Desc(CommandData data)
            => Get<MotionCard, string>(data, c => c.Obj1Desc);
        private static string Obj2Desc(CommandData data)
            => Get<MotionCard, string>(data, c => c.Obj2Desc);

        /// <summary>
        /// Limits is read-only and is reported as a single ushort.
        /// </summary>
        private static string Limits(CommandData data) =>

            Get<MotionCard, ushort>(data, c => c.Limits);

        /// <summary>
        /// IsMoving is read-only and passes only a getter to GetBool.
        /// </summary>
        private static string IsMoving(CommandData data) =>

            GetBool<MotionCard>(data, c => c.IsMoving);

        //Follow
        private static string LLFollowEnable(CommandData data)
            => GetSetBool<MotionCard>(data, c => c.LLFollowEnable, (c, v) => c.LLFollowEnable = v);

        /// <summary>
        /// FollowIgnoreZ and FollowZOnly are separate flags, each written independently of
        /// LLFollowEnable.
        /// </summary>
        private static string FollowIgnoreZ(CommandData data)
            => GetSetBool<MotionCard>(data, c => c.FollowIgnoreZ, (c, v) => c.FollowIgnoreZ = v);
        private static string FollowZOnly(CommandData data)
            => GetSetBool<MotionCard>(data, c => c.FollowZOnly, (c, v) => c.FollowZOnly = v);

        /// <summary>
        /// The per-axis percentages are read-only doubles, with no setter given to the helper.
        /// </summary>
        private static string XPercent(CommandData data)
            => Get<MotionCard, double>(data, c => c.XPercent);
        private static string YPercent(CommandData data)
            => Get<MotionCard, double>(data, c => c.YPercent);
        private static string ZPercent(CommandData data)
            => Get<MotionCard, double>(data, c => c.ZPercent);
        private static string APercent(CommandData data)
            => Get<MotionCard, double>(data, c => c.APercent);
        private static string CPercent(CommandData data)
            => Get<MotionCard, double>(data, c => c.CPercent);

        /// <summary>
        /// Action handlers take no value and call exactly one card method per command.
        /// </summary>
        private static string ZeroFollow(CommandData data)
            => Action<MotionCard>(data, c => c.ZeroFollow());
        /// <summary>
        /// Calls CalibrateZ with the three doubles in the order received, starting with v[0].
        /// </summary>
        private static string ZCalibrate(CommandData data)
            => ActionMulti<MotionCard, double>(data, 3, (c, v) => c.CalibrateZ(v[0], v[1], v[2]));
        private static string HomeOut(CommandData data)
            => Action<MotionCard>(data, c => c.HomeOut());
        private static string SetHomeOutPosition(CommandData data)
            => Action<MotionCard>(data, c => c.SetHomeOutPosition());
        private static string HomeIn(CommandData data)
            => Action<MotionCard>(data, c => c.HomeIn());
        private static string StepIn(CommandData data)
            => Action<MotionCard>(data, c => c.StepIn());
        private static string StepOut(CommandData data)
            => Action<MotionCard>(data, c => c.StepOut());
        /// <summary>
        /// SavePoint, GotoPoint and ClearPoints are forwarded without arguments. This class has no
        /// fields, so any saved points are kept outside it.
        /// </summary>
        private static string SavePoint(CommandData data)
            => Action<MotionCard>(data, c => c.SavePoint());
        private static string GotoPoint(CommandData data)
            => Action<MotionCard>(data, c => c.GotoPoint());
        private static string ClearPoints(CommandData data)
            => Action<MotionCard>(data, c => c.ClearPoints());
        /// <summary>
        /// Stop takes no arguments and goes through the same Action helper as the homing commands.
        /// </summary>
        private static string Stop(CommandData data)
            => Action<MotionCard>(data, c => c.Stop());
        private static string ZeroAllAxis(CommandData data)
            => Action<MotionCard>(data, c => c.ZeroAllAxis());
        private static string ZeroCondensor(CommandData data)
            => Action<MotionCard>(data, c => c.ZeroCondensor());

        /// <summary>
        /// The raw and plain absolute moves both pass three doubles in the order p[0], p[1], p[2].
        /// They differ only in which card method receives them.
        /// </summary>
        private static string MoveAbsoluteRaw(CommandData data)
            => ActionMulti<MotionCard, double>(data, 3, (c, p) => c.MoveAbsoluteRaw(p[0], p[1], p[2]));
        private static string MoveAbsolute(CommandData data)
            => ActionMulti<MotionCard, double>(data, 3, (c, p) => c.MoveAbsolute(p[0], p[1], p[2]));
        /// <summary>
        /// The approach move takes one double instead of three, through the single-value Action
        /// overload.
        /// </summary>
        private static string MoveAbsoluteApproach(CommandData data)
            => Action<MotionCard, double>(data, (c, v) => c.MoveAbsoluteApproach(v));

        /// <summary>
        /// Relative moves follow the absolute ones: three doubles in order, with a raw variant that
        /// calls a different card method.
        /// </summary>
        private static string MoveRelativeRaw(CommandData data)
            => ActionMulti<MotionCard, double>(data, 3, (c, p) => c.MoveRelativeRaw(p[0], p[1], p[2]));
        private static string MoveRelative(CommandData data)
            => ActionMulti<MotionCard, double>(data, 3, (c, p) => c.MoveRelative(p[0], p[1], p[2]));
        private static string MoveRelativeApproach(CommandData data)
            => Action<MotionCard, double>(data, (c, v) => c.MoveRelativeApproach(v));

        /// <summary>
        /// MoveVelocity exchanges three long values rather than doubles, so fractional velocities
        /// cannot be sent.
        /// </summary>
        private static string MoveVelocity(CommandData data)
            => ActionMulti<MotionCard, long>(data, 3, (c, p) => c.MoveVelocity(p[0], p[1], p[2]));

        /// <summary>
        /// CreepSpeed passes one double to a card method and offers no way to read it back.
        /// </summary>
        private static string CreepSpeed(CommandData data)
            => Action<MotionCard, double>(data, (c, v) => c.CreepSpeed(v));
        /// <summary>
        /// CreepDistance works the same way as CreepSpeed: it is a one-value command, not a
        /// readable property.
        /// </summary>
        private static string CreepDistance(CommandData data)
            => Action<MotionCard, double>(data, (c, v) => c.CreepDistance(v));

        /// <summary>
        /// ZScale is read-write as a ushort, from 0 to 65535.
        /// </summary>
        private static string ZScale(CommandData data)
            => GetSet<MotionCard, ushort>(data, c => c.ZScale, (c, v) => c.ZScale = v);

        /// <summary>
        /// UUX through UUC are read-write doubles, one per axis letter.
        /// </summary>
        private static string UUX(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.UUX, (c, v) => c.UUX = v);
        private static string UUY(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.UUY, (c, v) => c.UUY = v);
        private static string UUZ(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.UUZ, (c, v) => c.UUZ = v);
        private static string UUC(CommandData data)
            => GetSet<MotionCard, double>(data, c => c.UUC, (c, v) => c.UUC = v);
        /// <summary>
        /// TTLA is exchanged as a string, like Description, so no numeric conversion applies.
        /// </summary>
        private static string TTLA(CommandData data)
            => GetSet<MotionCard, string>(data, c => c.TTLA, (c, v) => c.TTLA = v);
    }
}
