/*
 * Exposes a Motion2Card through named text commands. GetTable maps each command name to a handler,
 * and each handler takes a CommandData whose Extra must hold the card. Every handler switches on
 * the argument count first, so a wrong count is answered by InvalidNumArgs before the card is
 * looked up. The matching case calls GetCard, which throws ArgumentErrorException E4 with SubCode
 * 6 when Extra is not a Motion2Card. Zero arguments usually query a property as text (booleans as
 * "1" or "0", positions as "X~Y~Z"); other counts convert arguments with Get<T>, set a property or
 * call a card method, and return ACK.
 */
using Obvavia.LLII_Core;
using Obvavia.LLII_Server;
using static Obvavia.LLII_Server.CommandTable;
using Obvavia.LLII_Server.Util;
using System;
using System.Collections.Generic;


namespace TelleBex.Server
{
    public static partial class M2Commands
    {

        /// <summary>
        /// Builds a new dictionary on every call, so a caller that adds or removes entries does not
        /// affect the table returned by later calls. Keys use the default string comparer, which is
        /// ordinal and case-sensitive, so "pos" does not find the POS handler. The collection
        /// initializer calls Add for each entry, so a repeated key would throw ArgumentException as
        /// soon as this method runs rather than silently replacing the earlier handler.
        /// </summary>
        public static Dictionary<string, CommandDelegate> GetTable()
        {
            // Entries fall into groups: identity and description, positions, per-axis boolean
            // flags, motion profile values, limits and tolerances, run and standby currents,
            // objective and follow settings, temperatures, encoder and calibration actions, homing
            // and point actions, and moves. Several command names differ from their handler names,
            // for example HIGH for Highl, PPLMAP for PPL, OBJF for ObjectiveFollow, ABSA for
            // MoveAbsoluteA and RELA for MoveRelativeApproach.
            return new Dictionary<string, CommandDelegate>
            {


                { "V", Volatile },

                { "TYPE", Type },
                { "SUBTYPE", SubType },
                { "HWREV", HWRev },
                { "SERIAL", Serial },
                { "UID", UID },
                { "ID", ID },
                { "PPLTYPE", PPLType},
				{ "PPLUID", PPLUID},
				{ "PPLSERIAL", PPLSerial},
				{ "PPLVER", PPLVer},
				{ "DESC", Description},
                { "POS", Position},
                { "RPOS", RawPosition},
                { "POSX", PositionX},
                { "POSY", PositionY},
                { "POSZ", PositionZ},
				{ "POSA", PositionA},
				{ "POSC", PositionC},
				{ "ENC", Encoder},

                { "RX", RX},
                { "RY", RY},
                { "RZ", RZ},
                { "RC", RC},
                { "RDX", RDX},
                { "RDY", RDY},
                { "RDZ", RDZ},
                { "RDA", RDA},
                { "RDC", RDC},
                { "RMX", RMX},
                { "RMY", RMY},
                { "RMZ", RMZ},
                { "RMA", RMA},
                { "RS", RS},
				{ "ACC", Acceleration},
                { "ACCZ", AccelerationZ},
                { "JACC", JAcceleration},
                { "JACCZ", JAccelerationZ},
                { "JSPEED", JSpeed},
                { "JSSPEED", JSSpeed},
                { "FIRST", First},
                { "FIRSTZ", FirstZ},
                { "JERK", Jerk},
                { "JERKZ", JerkZ},
                { "TOP", TopSpeed},
                { "TOPZ", TopSpeedZ},
                { "JTOP", JTopSpeed},
                { "JTOPZ", JTopSpeedZ},

                { "LOWL", Lowl},
                { "HIGH", Highl},
                { "INTOL", InTolerance},
                { "OUTTOL", OutTolerance},
                { "HINPOS", HomeInPosition},
                { "HOUTPOS", HomeOutPosition},
                { "OFFSET", Offset},
                { "FHIN", FixedHomeIn},
                { "STEPSIZE", StepSize},
				{ "XRC", XRunCurrent},
				{ "XSC", XStandbyCurrent},
				{ "YRC", YRunCurrent},
				{ "YSC", YStandbyCurrent},
				{ "ZRC", ZRunCurrent},
				{ "ZSC", ZStandbyCurrent},
				{ "ARC", ARunCurrent},
				{ "ASC", AStandbyCurrent},
                { "XUSTEP", XUstep},
                { "YUSTEP", YUstep},
                { "ZUSTEP", ZUstep},
                { "AUSTEP", AUstep},
				{ "XRES", XResistive},
				{ "YRES", YResistive},
				{ "ZRES", ZResistive},
				{ "ARES", AResistive},
				{ "CRES", CResistive},
				{ "PPLMAP", PPL},
                { "ANGLE", ApproachAngle},
                { "ANGLERAD", ApproachAngleRad},
                { "APPROACH", ApproachEnable},
                { "AUTOANGLE", AutoAngle},
                { "TRAP", Trapezoid},

                { "SSX", StepSizeX},
                { "SSY", StepSizeY},
                { "SSZ", StepSizeZ},
                { "SSA", StepSizeA},

                { "OBJLIFT", ObjLift},
                { "OBJDISP", ObjDisp},
                { "OBJF", ObjectiveFollow},
                
                { "OBJS", ObjChangeSpeed},
                { "OBJ", Objective},
                { "OBJSTRING", ObjectiveString},
                { "OBJ1DESC", Obj1Desc},
                { "OBJ2DESC", Obj2Desc},

                { "LIMITS", Limits},
                { "MOVING", IsMoving},

                { "HEATSINK", HeatSinkTemp},
                { "CPU", CPUTemp},
                { "RTEMPS", RetreiveTemperatures},

                { "FOLENABLE", LLFollowEnable},
                { "FOLIGNZ", FollowIgnoreZ},
                { "FOLZONLY", FollowZOnly},

                { "LIMPOLX", LimPolX},
                { "LIMPOLY", LimPolY},
                { "LIMPOLZ", LimPolZ},

                { "REDUCE", Reduce},

                { "XPER", XPercent},
                { "YPER", YPercent},
                { "ZPER", ZPercent},
                { "APER", APercent},
                { "CPER", CPercent},

                { "ENCINF", EncoderInfo},
                { "ENCZ", EncoderZero},
                { "ENCZX", EncoderZeroX},
                { "ENCZY", EncoderZeroY},
                { "ENCZZ", EncoderZeroZ},

                { "ZFOLLOW", ZeroFollow},
                { "ZCAL1", ZCalibrate1},
                { "ZCAL2", ZCalibrate2},


                { "HOUT", HomeOut },
                { "SETHOUTPOS", SetHomeOutPosition},
                { "HIN", HomeIn},
                { "STEPIN", StepIn},
                { "STEPOUT", StepOut},
                { "SAVE", SavePoint},
                { "GOTONXT", GotoPoint},
                { "GOTOPRV", GotoPrevious},
                { "CLEAR", ClearPoints},

                { "STOP", Stop},
                { "ZERO", ZeroAllAxis},
                { "ZEROC", ZeroCondensor},

                { "ABSRAW", MoveAbsoluteRaw},
                { "ABS", MoveAbsolute},
                { "ABSZ", MoveAbsoluteZ},
                { "ABSA", MoveAbsoluteA},

                { "RELRAW", MoveRelativeRaw},
                { "REL", MoveRelative},
                { "RELZ", MoveRelativeZ},
                { "RELA", MoveRelativeApproach},

                { "RAWVEL", MoveRawVelocity},
                { "VEL", MoveVelocity},

                { "CREEPREMAINING", CreepRemaining},
                { "CREEPSPEED", CreepSpeed},
                { "CREEP", Creep}


            };
        }

        /// <summary>
        /// Every handler fetches its card through this helper, so no card is cached between
        /// commands and each command acts on whatever object its own CommandData carries in Extra.
        /// A null data, a null Extra or an Extra of another type is turned into one
        /// ArgumentErrorException here, instead of a NullReferenceException surfacing later at the
        /// first member access on the card.
        /// </summary>
        private static Motion2Card GetCard(CommandData data)
        {
            // The || chain short-circuits left to right, so data.Extra is only read once data is
            // known to be non-null, and the type test runs last.
            if ((data == null) || (data.Extra == null) || !(data.Extra is Motion2Card))
            {
                // The code and SubCode are fixed strings, so every failure from this helper looks
                // the same whichever of the three conditions caused it.
                throw new ArgumentErrorException("E4") { SubCode = "6" };
            }

            // The type test above has already passed, so this as-cast cannot yield null and
            // callers use the result without checking it.
            return data.Extra as Motion2Card;
        }


        /// <summary>
        /// Reads or writes the card's Type. The switch looks only at data.Length, so a count other
        /// than 0 or 1 returns InvalidNumArgs without GetCard being called, and such a call gets
        /// the argument-count reply even when no card is attached.
        /// </summary>
        private static string Type(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        // The card is fetched inside each case rather than before the switch,
                        // which is why the default branch never raises the missing-card error.
                        var card = GetCard(data);


                        // Interpolation turns the value into its decimal text, so a Type of 12
                        // comes back as "12".
                        return $"{card.Type}";
                    }

                case 1:
                    {
                        var card = GetCard(data);


                        // The new value is requested as ushort, whose range is 0 to 65535; how an
                        // argument outside that range is handled is decided by Get.
                        var cmd = data.Get<ushort>(0);

                        card.Type = cmd;


                        // ACK is reached only when Get and the setter both return normally; an
                        // exception from either leaves this handler and no reply string is
                        // produced here.
                        return ACK;
                    }

                default:
                    // The reply for an unsupported count is whatever data.InvalidNumArgs returns;
                    // this handler adds nothing to it.
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Same query-or-set pattern as Type, applied to SubType. For example, one argument that
        /// Get converts to 3 stores 3 and the reply is "A"; a later call with no arguments returns
        /// "3" unless the card's value changed in between.
        /// </summary>
        private static string SubType(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.SubType}";
                    }

                case 1:
                    {
                        var card = GetCard(data);


                        // ushort again, so SUBTYPE and TYPE accept the same numeric range.
                        var cmd = data.Get<ushort>(0);

                        card.SubType = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Hardware revision is report-only: just the zero-argument case exists, so passing any
        /// value, even a single one, ends in InvalidNumArgs and never reaches the card.
        /// </summary>
        private static string HWRev(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        // The text is whatever the HWRev value's ToString produces, formatted with
                        // the current culture as string interpolation does.
                        return $"{card.HWRev}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }



        /// <summary>
        /// Serial number query with no setter; every argument count except zero is rejected, so
        /// this table offers no way to change it.
        /// </summary>
        private static string Serial(CommandData data)
        {

            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.Serial}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reports UID only. As with the other identity queries, the card is looked up only in the
        /// zero-argument branch, so a wrong count is reported even when Extra holds no Motion2Card.
        /// </summary>
        private static string UID(CommandData data)
        {

            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.UID}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reports the card's ID as text; any argument makes the command fall to InvalidNumArgs.
        /// </summary>
        private static string ID(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.ID}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Read-only query of PPLType. The PPLUID, PPLSERIAL and PPLVER queries that follow share
        /// this exact shape and differ only in the property they read.
        /// </summary>
        private static string PPLType(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.PPLType}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reports PPLUID; any count other than zero is refused.
        /// </summary>
        private static string PPLUID(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.PPLUID}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reports PPLSerial; there is no setter case, so one argument is as invalid as five.
        /// </summary>
        private static string PPLSerial(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.PPLSerial}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reports PPLVer as interpolated text; with arguments the command is refused by
        /// InvalidNumArgs.
        /// </summary>
        private static string PPLVer(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.PPLVer}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Queries or replaces the free-text Description. The whole string comes from a single
        /// argument, so a value that arrives as two or more separate arguments falls into the
        /// default branch instead of being joined.
        /// </summary>
        private static string Description(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        // Interpolating a null Description yields an empty string, so the query
                        // does not fail when no description has been set.
                        return $"{card.Description}";
                    }

                case 1:
                    {
                        var card = GetCard(data);


                        // Get<string> is the only conversion; the text goes to the card as
                        // returned, with no trimming or length check in this handler.
                        card.Description = data.Get<string>(0);


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reads or writes Position as a group of three coordinates. A query joins X, Y and Z with
        /// tildes, so X 1.5, Y -2, Z 0 gives "1.5~-2~0" under a culture that uses a dot as the
        /// decimal separator. A set needs exactly three arguments; one or two are rejected, so a
        /// single coordinate is changed with POSX, POSY or POSZ instead.
        /// </summary>
        private static string Position(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        // Each coordinate is read through the Position property separately, three
                        // reads in all.
                        return $"{card.Position.X}~{card.Position.Y}~{card.Position.Z}";
                    }
                case 3:
                    {
                        var card = GetCard(data);
                        // A new Position is filled and handed over in one assignment, so the
                        // card's setter receives all three coordinates together.
                        var cmd = new Position();

                        // Arguments are taken in X, Y, Z order and the card is written only after
                        // all three convert; if any Get throws, card.Position keeps its old value.
                        cmd.X = data.Get<Double>(0);
                        cmd.Y = data.Get<Double>(1);
                        cmd.Z = data.Get<Double>(2);
                        card.Position = cmd;

                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Raw counterpart of POS: the same tilde-joined query and three-argument set, applied to
        /// RawPosition, so both replies share one text format.
        /// </summary>
        private static string RawPosition(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.RawPosition.X}~{card.RawPosition.Y}~{card.RawPosition.Z}";
                    }
                case 3:
                    {
                        var card = GetCard(data);
                        // Built the same way as in Position, so a conversion failure on any of the
                        // three arguments leaves RawPosition untouched.
                        var cmd = new Position();

                        cmd.X = data.Get<Double>(0);
                        cmd.Y = data.Get<Double>(1);
                        cmd.Z = data.Get<Double>(2);
                        card.RawPosition = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Single-axis access to PositionX as a double. The converted value goes straight to the
        /// setter; this handler applies no limits, so any range rule lives in Get&lt;double&gt; or
        /// in the card.
        /// </summary>
        private static string PositionX(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.PositionX}";
                    }
                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.PositionX = cmd;

                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// PositionY counterpart of POSX, with the same one-double set and plain query.
        /// </summary>
        private static string PositionY(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.PositionY}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.PositionY = cmd;

                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// PositionZ counterpart of POSX; unlike POS, it changes Z alone without X and Y having to
        /// be supplied.
        /// </summary>
        private static string PositionZ(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.PositionZ}";
                    }
                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.PositionZ = cmd;

                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// PositionA is not part of the POS triple, so this is the only command in the table that
        /// reads or writes that property directly.
        /// </summary>
        private static string PositionA(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.PositionA}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.PositionA = cmd;

                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Like POSA, PositionC lies outside the POS triple and is read or written directly only
        /// through this command.
        /// </summary>
        private static string PositionC(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.PositionC}";
                    }
                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.PositionC = cmd;

                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Query-only view of Encoder in the same "X~Y~Z" layout as POS; there is no set case, so
        /// any argument makes the command fail with InvalidNumArgs.
        /// </summary>
        private static string Encoder(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.Encoder.X}~{card.Encoder.Y}~{card.Encoder.Z}";
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Boolean flag RX. A query returns "1" or "0" rather than the "True" or "False" that
        /// interpolating a bool would produce, so the reply is always a single digit.
        /// </summary>
        private static string RX(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.RX) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        // Get<bool> decides which argument text counts as true; this handler only
                        // stores the result.
                        var cmd = data.Get<bool>(0);

                        card.RX = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Boolean flag RY, with the same "1"/"0" query and single-argument set as RX.
        /// </summary>
        private static string RY(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.RY) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.RY = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean flag RZ. Leaving out the argument turns the call into a query rather than an
        /// error, and a second argument makes it invalid.
        /// </summary>
        private static string RZ(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.RZ) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.RZ = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean flag RC. The set branch replies only "A", never the stored value, so confirming
        /// the new state takes a separate query.
        /// </summary>
        private static string RC(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.RC) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.RC = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean flag RDX. The RD and RM flag groups have one handler per axis, and each is a
        /// plain property read or write with no cross-checks between flags in this file.
        /// </summary>
        private static string RDX(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.RDX) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.RDX = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean flag RDY; one argument sets it, none reads it back as "1" or "0".
        /// </summary>
        private static string RDY(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.RDY) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.RDY = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean flag RDZ, same shape as RDX.
        /// </summary>
        private static string RDZ(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.RDZ) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.RDZ = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean flag RDA. The RD group covers X, Y, Z, A and C, the RM group X, Y, Z and A, and
        /// the plain R group X, Y, Z and C.
        /// </summary>
        private static string RDA(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.RDA) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.RDA = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean flag RDC; returns "A" after a set and a single digit after a query.
        /// </summary>
        private static string RDC(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.RDC) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.RDC = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean flag RMX, with the same query-or-set shape as the other flag handlers.
        /// </summary>
        private static string RMX(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.RMX) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.RMX = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean flag RMY; one bool argument sets it, no argument reads it.
        /// </summary>
        private static string RMY(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.RMY) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.RMY = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean flag RMZ; two or more arguments are rejected before the card is fetched.
        /// </summary>
        private static string RMZ(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.RMZ) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.RMZ = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean flag RMA, last member of the RM group.
        /// </summary>
        private static string RMA(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.RMA) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.RMA = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean flag RS, a single flag with no per-axis variants.
        /// </summary>
        private static string RS(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.RS) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.RS = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reads or writes Acceleration as a double. Motion values come in plain and Z pairs (ACC
        /// and ACCZ, JACC and JACCZ, FIRST and FIRSTZ, JERK and JERKZ, TOP and TOPZ, JTOP and
        /// JTOPZ), each pair member stored through its own property with no coupling in this file.
        /// </summary>
        private static string Acceleration(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.Acceleration}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.Acceleration = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Z counterpart of ACC; setting one leaves the other untouched as far as this handler
        /// goes.
        /// </summary>
        private static string AccelerationZ(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.AccelerationZ}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.AccelerationZ = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reads or writes JAcceleration as a double, independent of ACC.
        /// </summary>
        private static string JAcceleration(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.JAcceleration}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.JAcceleration = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Z counterpart of JACC, also a double.
        /// </summary>
        private static string JAccelerationZ(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.JAccelerationZ}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.JAccelerationZ = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reads or writes JSpeed, which this handler converts as float rather than double.
        /// </summary>
        private static string JSpeed(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.JSpeed}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        // cmd is a float, so an argument with more precision than a float holds is
                        // narrowed: digits beyond about the seventh significant one are lost
                        // before the card sees the value.
                        var cmd = data.Get<float>(0);

                        card.JSpeed = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Float-based like JSpeed; neither speed has a Z variant in this table.
        /// </summary>
        private static string JSSpeed(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.JSSpeed}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<float>(0);

                        card.JSSpeed = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reads or writes First as a double; FIRSTZ holds the Z value separately.
        /// </summary>
        private static string First(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.First}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.First = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Z counterpart of FIRST, converted as double.
        /// </summary>
        private static string FirstZ(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.FirstZ}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.FirstZ = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reads or writes Jerk, which unlike the other profile values is converted as a byte.
        /// </summary>
        private static string Jerk(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.Jerk}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        // A byte holds only whole numbers from 0 to 255, so a fractional or larger
                        // jerk cannot be expressed through this command.
                        var cmd = data.Get<byte>(0);

                        card.Jerk = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Z counterpart of JERK, also a byte in the range 0 to 255.
        /// </summary>
        private static string JerkZ(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.JerkZ}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<byte>(0);

                        card.JerkZ = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reads or writes TopSpeed as a double.
        /// </summary>
        private static string TopSpeed(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.TopSpeed}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.TopSpeed = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Z counterpart of TOP, stored separately.
        /// </summary>
        private static string TopSpeedZ(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.TopSpeedZ}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.TopSpeedZ = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Reads or writes JTopSpeed as a double; TOP and JTOP are separate properties.
        /// </summary>
        private static string JTopSpeed(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.JTopSpeed}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.JTopSpeed = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Z counterpart of JTOP.
        /// </summary>
        private static string JTopSpeedZ(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.JTopSpeedZ}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.JTopSpeedZ = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Reads or writes Lowl as a UInt16. It pairs with Highl under the HIGH command; each is
        /// stored on its own, with no ordering check between the two in this file.
        /// </summary>
        private static string Lowl(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.Lowl}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.Lowl = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }



        /// <summary>
        /// Registered under the command name HIGH, not HIGHL; converts its single argument as
        /// UInt16.
        /// </summary>
        private static string Highl(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.Highl}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.Highl = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Reads or writes InTolerance as a UInt16, so only whole values from 0 to 65535 fit the
        /// type.
        /// </summary>
        private static string InTolerance(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.InTolerance}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.InTolerance = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reads or writes OutTolerance as a UInt16, independent of INTOL.
        /// </summary>
        private static string OutTolerance(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.OutTolerance}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.OutTolerance = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Reads or writes HomeInPosition as a tilde-joined triple, using the same three-argument
        /// rule as POS.
        /// </summary>
        private static string HomeInPosition(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.HomeInPosition.X}~{card.HomeInPosition.Y}~{card.HomeInPosition.Z}";
                    }

                case 3:
                    {
                        var card = GetCard(data);

                        var cmd = new Position();

                        cmd.X = data.Get<Double>(0);
                        cmd.Y = data.Get<Double>(1);
                        cmd.Z = data.Get<Double>(2);
                        // Assigned only after all three coordinates convert, so a bad third
                        // argument leaves the old home-in position in place.
                        card.HomeInPosition = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reads or writes HomeOutPosition as a triple. SETHOUTPOS, further down, is a separate
        /// zero-argument command that calls a card method instead of taking coordinates.
        /// </summary>
        private static string HomeOutPosition(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.HomeOutPosition.X}~{card.HomeOutPosition.Y}~{card.HomeOutPosition.Z}";
                    }

                case 3:
                    {
                        var card = GetCard(data);

                        var cmd = new Position();

                        cmd.X = data.Get<Double>(0);
                        cmd.Y = data.Get<Double>(1);
                        cmd.Z = data.Get<Double>(2);
                        card.HomeOutPosition = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Reads or writes Offset as a tilde-joined triple; a query with X 0, Y 0, Z 0.25 returns
        /// "0~0~0.25" under a culture with a dot as the decimal separator.
        /// </summary>
        private static string Offset(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.Offset.X}~{card.Offset.Y}~{card.Offset.Z}";
                    }

                case 3:
                    {
                        var card = GetCard(data);

                        var cmd = new Position();

                        cmd.X = data.Get<Double>(0);
                        cmd.Y = data.Get<Double>(1);
                        cmd.Z = data.Get<Double>(2);
                        card.Offset = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean FixedHomeIn, returned as "1" or "0" and set from one bool argument.
        /// </summary>
        private static string FixedHomeIn(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.FixedHomeIn) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.FixedHomeIn = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Reads or writes the general StepSize as a double; SSX, SSY, SSZ and SSA have their own
        /// per-axis values.
        /// </summary>
        private static string StepSize(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.StepSize}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.StepSize = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Current settings come as run and standby pairs for X, Y, Z and A, each a UInt16 read or
        /// written on its own; the table has no current pair for C.
        /// </summary>
        private static string XRunCurrent(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.XRunCurrent}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.XRunCurrent = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Standby partner of XRC, stored independently of the run value.
        /// </summary>
        private static string XStandbyCurrent(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.XStandbyCurrent}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.XStandbyCurrent = cmd;



                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Run value for Y as a UInt16.
        /// </summary>
        private static string YRunCurrent(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.YRunCurrent}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.YRunCurrent = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Standby value for Y as a UInt16.
        /// </summary>
        private static string YStandbyCurrent(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.YStandbyCurrent}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.YStandbyCurrent = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Run value for Z as a UInt16.
        /// </summary>
        private static string ZRunCurrent(CommandData data)

        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.ZRunCurrent}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.ZRunCurrent = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Standby value for Z as a UInt16.
        /// </summary>
        private static string ZStandbyCurrent(CommandData data)

        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.ZStandbyCurrent}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.ZStandbyCurrent = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Run value for A as a UInt16.
        /// </summary>
        private static string ARunCurrent(CommandData data)

        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.ARunCurrent}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.ARunCurrent = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Standby value for A as a UInt16, last of the four pairs.
        /// </summary>
        private static string AStandbyCurrent(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.AStandbyCurrent}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.AStandbyCurrent = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }



        /// <summary>
        /// Reads or writes XUstep as a UInt16; the four Ustep commands cover X, Y, Z and A.
        /// </summary>
        private static string XUstep(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.XUstep}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.XUstep = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }



        /// <summary>
        /// Reads or writes YUstep as a UInt16.
        /// </summary>
        private static string YUstep(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.YUstep}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.YUstep = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }



        /// <summary>
        /// Reads or writes ZUstep as a UInt16.
        /// </summary>
        private static string ZUstep(CommandData data)

        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.ZUstep}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.ZUstep = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }



        /// <summary>
        /// Reads or writes AUstep as a UInt16.
        /// </summary>
        private static string AUstep(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.AUstep}";
                    }

                case 1:
                    {

                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.AUstep = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Read-only flag XResistive returned as "1" or "0"; with any argument the command is
        /// refused.
        /// </summary>
        private static string XResistive(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.XResistive) { return "1"; } else { return "0"; }
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Read-only flag YResistive, same "1"/"0" reply.
        /// </summary>
        private static string YResistive(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.YResistive) { return "1"; } else { return "0"; }


                    }



                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Read-only flag ZResistive.
        /// </summary>
        private static string ZResistive(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.ZResistive) { return "1"; } else { return "0"; }



                    }



                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Read-only flag AResistive.
        /// </summary>
        private static string AResistive(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.AResistive) { return "1"; } else { return "0"; }

                    }



                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Read-only flag CResistive; unlike the current and Ustep groups, the Resistive group
        /// includes C.
        /// </summary>
        private static string CResistive(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.CResistive) { return "1"; } else { return "0"; }



                    }



                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Registered as PPLMAP; reads or writes the card's PPL as a UInt16, while the other PPL
        /// commands are read-only.
        /// </summary>
        private static string PPL(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.PPL}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.PPL = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Reads or writes ApproachAngle as a double.
        /// </summary>
        private static string ApproachAngle(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.ApproachAngle}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.ApproachAngle = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// A separate property from ApproachAngle; this handler does no conversion between the two,
        /// so any link between them is up to the card.
        /// </summary>
        private static string ApproachAngleRad(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.ApproachAngleRad}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.ApproachAngleRad = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean ApproachEnable, queried as "1" or "0" and set from one bool.
        /// </summary>
        private static string ApproachEnable(CommandData data)

        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.ApproachEnable) { return "1"; } else { return "0"; }


                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.ApproachEnable = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean AutoAngle, same flag pattern.
        /// </summary>
        private static string AutoAngle(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.AutoAngle) { return "1"; } else { return "0"; }
                    }



                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.AutoAngle = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean Trapezoid, registered as TRAP.
        /// </summary>
        private static string Trapezoid(CommandData data)

        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.Trapezoid) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.Trapezoid = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Per-axis step size for X as a double, separate from the general STEPSIZE.
        /// </summary>
        private static string StepSizeX(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.StepSizeX}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.StepSizeX = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Per-axis step size for Y as a double.
        /// </summary>
        private static string StepSizeY(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.StepSizeY}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.StepSizeY = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Per-axis step size for Z as a double.
        /// </summary>
        private static string StepSizeZ(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.StepSizeZ}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.StepSizeZ = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Per-axis step size for A as a double; there is no C step size.
        /// </summary>
        private static string StepSizeA(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.StepSizeA}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.StepSizeA = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Reads or writes ObjLift as a double.
        /// </summary>
        private static string ObjLift(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.ObjLift}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.ObjLift = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Reads or writes ObjDisp as a double.
        /// </summary>
        private static string ObjDisp(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.ObjDisp}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.ObjDisp = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean ObjectiveFollow, registered as OBJF, queried as "1" or "0".
        /// </summary>
        private static string ObjectiveFollow(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.ObjectiveFollow) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.ObjectiveFollow = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Registered as OBJS; reads or writes ObjChangeSpeed as a double.
        /// </summary>
        private static string ObjChangeSpeed(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.ObjChangeSpeed}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<double>(0);

                        card.ObjChangeSpeed = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Read-only: reports Objective with no set case, so this table cannot change it through
        /// OBJ.
        /// </summary>
        private static string Objective(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.Objective}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Read-only text form of the objective, reported as interpolated ObjectiveString.
        /// </summary>
        private static string ObjectiveString(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.ObjectiveString}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Queries or replaces Obj1Desc from one string argument; a null value is reported as empty
        /// text.
        /// </summary>
        private static string Obj1Desc(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.Obj1Desc}";
                    }

                case 1:
                    {
                        var card = GetCard(data);


                        card.Obj1Desc = data.Get<string>(0);


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Queries or replaces Obj2Desc, same rules as OBJ1DESC.
        /// </summary>
        private static string Obj2Desc(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.Obj2Desc}";
                    }

                case 1:
                    {
                        var card = GetCard(data);


                        card.Obj2Desc = data.Get<string>(0);


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Read-only report of Limits, rendered by interpolation with whatever ToString its type
        /// has.
        /// </summary>
        private static string Limits(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.Limits}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Registered as MOVING; reports the IsMoving flag as "1" or "0". The move commands below
        /// reply "A" as soon as the card call returns, and this separate query reports the flag.
        /// </summary>
        private static string IsMoving(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);



                        if (card.IsMoving) { return "1"; } else { return "0"; }
                    }
                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Read-only report of HeatSinkTemp, formatted with the current culture.
        /// </summary>
        private static string HeatSinkTemp(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.HeatSinkTemp}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Read-only report of CPUTemp, formatted with the current culture.
        /// </summary>
        private static string CPUTemp(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.CPUTemp}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Registered as RTEMPS; unlike HEATSINK and CPU, this boolean RetreiveTemperatures can be
        /// both read and set.
        /// </summary>
        private static string RetreiveTemperatures(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.RetreiveTemperatures) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.RetreiveTemperatures = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Boolean LLFollowEnable, registered as FOLENABLE.
        /// </summary>
        private static string LLFollowEnable(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.LLFollowEnable) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.LLFollowEnable = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Boolean FollowIgnoreZ, registered as FOLIGNZ; this file does not check it against
        /// FOLZONLY, so both can be set true together.
        /// </summary>
        private static string FollowIgnoreZ(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.FollowIgnoreZ) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.FollowIgnoreZ = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Boolean FollowZOnly, registered as FOLZONLY.
        /// </summary>
        private static string FollowZOnly(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.FollowZOnly) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.FollowZOnly = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Boolean LimPolX, queried as "1" or "0" and set from one bool.
        /// </summary>
        private static string LimPolX(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.LimPolX) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.LimPolX = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Boolean LimPolY, same pattern.
        /// </summary>
        private static string LimPolY(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.LimPolY) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.LimPolY = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Boolean LimPolZ; the LimPol group has no A or C member.
        /// </summary>
        private static string LimPolZ(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        if (card.LimPolZ) { return "1"; } else { return "0"; }



                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<bool>(0);

                        card.LimPolZ = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Reads or writes Reduce as a UInt16.
        /// </summary>
        private static string Reduce(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.Reduce}";
                    }

                case 1:
                    {
                        var card = GetCard(data);

                        var cmd = data.Get<UInt16>(0);

                        card.Reduce = cmd;


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Read-only report of XPercent; XPER, YPER, ZPER, APER and CPER share this query-only
        /// shape.
        /// </summary>
        private static string XPercent(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.XPercent}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Read-only report of YPercent.
        /// </summary>
        private static string YPercent(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.YPercent}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Read-only report of ZPercent.
        /// </summary>
        private static string ZPercent(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.ZPercent}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Read-only report of APercent.
        /// </summary>
        private static string APercent(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.APercent}";
                    }



                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Read-only report of CPercent.
        /// </summary>
        private static string CPercent(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.CPercent}";
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Action command: takes no arguments, calls EncoderInfo on the card and replies "A". Any
        /// result of that call is not passed back through this reply.
        /// </summary>
        private static string EncoderInfo(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.EncoderInfo();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Calls EncoderZero with no arguments; ENCZX, ENCZY and ENCZZ call the per-axis methods
        /// instead.
        /// </summary>
        private static string EncoderZero(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                       card.EncoderZero();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Calls EncoderZeroX; one or more arguments are rejected before the card is touched.
        /// </summary>
        private static string EncoderZeroX(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.EncoderZeroX();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Calls EncoderZeroY with no arguments.
        /// </summary>
        private static string EncoderZeroY(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.EncoderZeroY();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Calls EncoderZeroZ with no arguments.
        /// </summary>
        private static string EncoderZeroZ(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.EncoderZeroZ();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Registered as ZFOLLOW; calls ZeroFollow and replies "A" once it returns.
        /// </summary>
        private static string ZeroFollow(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.ZeroFollow();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Registered as ZCAL1; calls ZCalibrate1 with no arguments.
        /// </summary>
        private static string ZCalibrate1(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.ZCalibrate1();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Registered as ZCAL2; unlike ZCAL1 it needs exactly one argument, so with no arguments it
        /// is not a query but an InvalidNumArgs reply.
        /// </summary>
        private static string ZCalibrate2(CommandData data)
        {
            switch (data.Length)
            {

                case 1:
                    {
                        var card = GetCard(data);

                        // The argument is converted as Int32 and passed as is; any range rule is
                        // left to Get and the card.
                        Int32 cmd = data.Get<Int32>(0);

                        card.ZCalibrate2(cmd);


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }



        /// <summary>
        /// Registered as HOUT; calls HomeOut and replies "A" when the call returns.
        /// </summary>
        private static string HomeOut(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.HomeOut();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Calls SetHomeOutPosition with no arguments, unlike HOUTPOS, which takes three
        /// coordinates.
        /// </summary>
        private static string SetHomeOutPosition(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                       card.SetHomeOutPosition();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Registered as HIN; calls HomeIn with no arguments.
        /// </summary>
        private static string HomeIn(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.HomeIn();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Calls StepIn with no arguments; any step amount comes from the card's own settings, not
        /// from this command.
        /// </summary>
        private static string StepIn(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.StepIn();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Calls StepOut with no arguments.
        /// </summary>
        private static string StepOut(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.StepOut();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Registered as SAVE; calls SavePoint with no arguments.
        /// </summary>
        private static string SavePoint(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                       card.SavePoint();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Registered as GOTONXT; calls GotoPoint with no arguments.
        /// </summary>
        private static string GotoPoint(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.GotoPoint();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Registered as GOTOPRV; calls GotoPrevious with no arguments.
        /// </summary>
        private static string GotoPrevious(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.GotoPrevious();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Registered as CLEAR; calls ClearPoints with no arguments.
        /// </summary>
        private static string ClearPoints(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.ClearPoints();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Calls Stop; like every action here, it still rejects a call that carries arguments
        /// rather than ignoring them.
        /// </summary>
        private static string Stop(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.Stop();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Registered as ZERO; calls ZeroAllAxis with no arguments.
        /// </summary>
        private static string ZeroAllAxis(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.ZeroAllAxis();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Registered as ZEROC; calls ZeroCondensor with no arguments.
        /// </summary>
        private static string ZeroCondensor(CommandData data)
        {
            switch (data.Length)
            {

                case 0:
                    {
                        var card = GetCard(data);


                        card.ZeroCondensor();


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }

        /// <summary>
        /// Registered as ABSRAW; takes exactly three doubles and passes them to MoveAbsoluteRaw in
        /// argument order.
        /// </summary>
        private static string MoveAbsoluteRaw(CommandData data)
        {
            switch (data.Length)

            {

                case 3:
                    {
                        var card = GetCard(data);


                        // C# evaluates the three Get calls left to right before the call, so a
                        // conversion failure in any of them means the card method is never
                        // invoked.
                        card.MoveAbsoluteRaw(data.Get<double>(0), data.Get<double>(1), data.Get<double>(2));

                        return ACK;
                    }
                default:
                    return data.InvalidNumArgs();
            }

        }


        /// <summary>
        /// Registered as ABS; three doubles go to MoveAbsolute, with the same all-or-nothing
        /// conversion as ABSRAW.
        /// </summary>
        private static string MoveAbsolute(CommandData data)
        {
            switch (data.Length)

            {

                case 3:
                    {
                        var card = GetCard(data);


                        card.MoveAbsolute(data.Get<double>(0), data.Get<double>(1), data.Get<double>(2));

                        return ACK;
                    }
                default:
                    return data.InvalidNumArgs();
            }

        }


        /// <summary>
        /// Registered as ABSZ; one double goes to MoveAbsoluteZ, and no argument or more than one
        /// is rejected.
        /// </summary>
        private static string MoveAbsoluteZ(CommandData data)
        {
            switch (data.Length)
            {

                case 1:
                    {
                        var card = GetCard(data);

                        double cmd = data.Get<double>(0);

                        card.MoveAbsoluteZ(cmd);


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }

        }


        /// <summary>
        /// Registered as ABSA; the single double is handed to MoveAbsoluteApproach, so the handler
        /// name and the card method differ.
        /// </summary>
        private static string MoveAbsoluteA(CommandData data)
        {
            switch (data.Length)
            {

                case 1:
                    {
                        var card = GetCard(data);

                        double cmd = data.Get<double>(0);

                        card.MoveAbsoluteApproach(cmd);


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }

        }


        /// <summary>
        /// Registered as RELRAW; three doubles go to MoveRelativeRaw in argument order.
        /// </summary>
        private static string MoveRelativeRaw(CommandData data)
        {
            switch (data.Length)
            {

                case 3:
                    {
                        var card = GetCard(data);


                        card.MoveRelativeRaw(data.Get<double>(0), data.Get<double>(1), data.Get<double>(2));


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }

        }


        /// <summary>
        /// Registered as REL; three doubles go to MoveRelative.
        /// </summary>
        private static string MoveRelative(CommandData data)
        {
            switch (data.Length)
            {

                case 3:
                    {
                        var card = GetCard(data);


                        card.MoveRelative(data.Get<double>(0), data.Get<double>(1), data.Get<double>(2));


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }

        }


        /// <summary>
        /// Registered as RELZ; one double goes to MoveRelativeZ.
        /// </summary>
        private static string MoveRelativeZ(CommandData data)
        {
            switch (data.Length)
            {

                case 1:
                    {
                        var card = GetCard(data);

                        double cmd = data.Get<double>(0);

                        card.MoveRelativeZ(cmd);


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }

        }


        /// <summary>
        /// Registered as RELA; one double goes to MoveRelativeApproach.
        /// </summary>
        private static string MoveRelativeApproach(CommandData data)
        {
            switch (data.Length)
            {

                case 1:
                    {
                        var card = GetCard(data);

                        double cmd = data.Get<double>(0);

                        card.MoveRelativeApproach(cmd);


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }

        }


        /// <summary>
        /// Registered as RAWVEL; accepts only four arguments, each converted as Int64, unlike VEL,
        /// which also accepts three.
        /// </summary>
        private static string MoveRawVelocity(CommandData data)
        {
            switch (data.Length)
            {

                case 4:
                    {
                        var card = GetCard(data);


                        card.MoveRawVelocity(data.Get<Int64>(0), data.Get<Int64>(1), data.Get<Int64>(2), data.Get<Int64>(3));


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }

        }


        /// <summary>
        /// Registered as VEL; the count picks the card overload, three Int64 values for one
        /// MoveVelocity call and four for the other, while any other count is refused.
        /// </summary>
        private static string MoveVelocity(CommandData data)
        {
            switch (data.Length)
            {

                case 3:
                    {
                        var card = GetCard(data);


                        card.MoveVelocity(data.Get<Int64>(0), data.Get<Int64>(1), data.Get<Int64>(2));


                        return ACK;
                    }

                case 4:
                    {
                        var card = GetCard(data);


                        card.MoveVelocity(data.Get<Int64>(0), data.Get<Int64>(1), data.Get<Int64>(2), data.Get<Int64>(3));


                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }

        }


        /// <summary>
        /// Reports the result of calling CreepRemaining, not a stored property, so each query runs
        /// that method again.
        /// </summary>
        private static string CreepRemaining(CommandData data)
        {
            switch (data.Length)

            {

                case 0:
                    {
                        var card = GetCard(data);


                        return $"{card.CreepRemaining()}";
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Sets the creep speed by calling CreepSpeed with one double; there is no query case, so a
        /// call without arguments is refused.
        /// </summary>
        private static string CreepSpeed(CommandData data)
        {
            switch (data.Length)
            {

                case 1:
                    {
                        var card = GetCard(data);

                        double cmd = data.Get<double>(0);

                        card.CreepSpeed(cmd);

                        return ACK;
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }


        /// <summary>
        /// Registered as CREEP; exactly three arguments, the first converted as Int32 and the other
        /// two as doubles.
        /// </summary>
        private static string Creep(CommandData data)
        {
            switch (data.Length)

            {

                case 3:
                    {
                        var card = GetCard(data);


                        // Because the first argument is an Int32 and the next two are doubles,
                        // their order matters; swapping them changes what Get is asked to convert.
                        Int32 dim = data.Get<Int32>(0);



                        card.Creep(dim, data.Get<double>(1), data.Get<double>(2));

                        return ACK;
                    }
                default:
                    return data.InvalidNumArgs();
            }

        }

        /// <summary>
        /// The reply "A" returned by every successful set and action handler, while queries return
        /// data instead. Its place at the end of the class does not matter, since the static
        /// initializer has set it before any handler can read it.
        /// </summary>
        private static string ACK = "A";





    }



}
