/*
 * Simulates a four-channel amplifier and stimulator that answers the same text protocol as the
 * hardware. Connect must run first, because it allocates m_Amps, m_Stims and m_Volume and sets
 * their defaults. ParseString turns tabs into spaces, tokenises the line and switches on the
 * command. Replies end in a carriage return; errors are E,2 for a wrong argument count, E,3 for a
 * bad channel or first argument, and E,4 for a bad value. Channel arguments pass through
 * WhichChannel, and the Set helpers and inline loops then apply a value to one channel or, for
 * "A", to all four.
 */
using System;
using System.IO.Ports;
using System.Globalization;
using System.Linq;

namespace Obvavia.LLII_Core
{
    public class StAmp2Demo: Demo
    {
        public override string Port { get { return m_Port; } }
        /// <summary>
        /// The baud argument is not used. Each channel gets a 20000 low-pass, 0 high-pass, pre-gain
        /// 10 and main gain 0.
        /// </summary>
        public override bool Connect(string port, int baud) 
        {
            m_Port = port;
            m_Station = 0;
            m_Volume = new ushort[2];
            m_Volume[0] = 0;
            m_Volume[1] = 0;
            m_AutoDelay = 100;
            m_AutoTrig = false;
            m_Desc = "Demo StAmp";
            m_TestSigFreq = 0;

            m_Amps = new Amp_t[NUM_CHANNELS];
            m_Stims = new Stim_t[NUM_CHANNELS];

            for(int i=0;i<NUM_CHANNELS;i++)
            {
                m_Amps[i].m_LowPassFreq = 20000;
                m_Amps[i].m_HighPassFreq = 0;
                m_Amps[i].m_PreGain = 10;
                m_Amps[i].m_MainGain = 0;

                m_Stims[i].TrigSource = TrigSource_t.TRIG_0;
                m_Stims[i].Edge = Edge_t.Edge_RISING;
                m_Stims[i].Duration = 100;
                m_Stims[i].CurrentNVoltage = false;
                m_Stims[i].Source = DAC_Source_t.EXT_DAC_0;
                // SetTrigger with ALL_ARG and Num 4 rewrites source, edge and duration on every
                // channel, so after the loop each channel has TRIG_NONE rather than the TRIG_0 set
                // just above.
                SetTrigger(ALL_ARG, NUM_CHANNELS, TrigSource_t.TRIG_NONE, Edge_t.Edge_RISING, 100);
            }
    
            return true;
        }

        string m_Port = "";
        const ushort NUM_CHANNELS = 4;

        ushort m_Station;

        /// <summary>
        /// These codes lie above the channel numbers 0–3 so that WhichChannel can return them in
        /// the same ushort.
        /// </summary>
        const ushort INVALID_ARG = 6;
        const ushort ALL_ARG = 7;
        const ushort NONE_ARG = 8;
        /// <summary>
        /// Two entries, indexed 0 and 1 by the VOLUME command.
        /// </summary>
        ushort[] m_Volume;
        uint m_AutoDelay;
        bool m_AutoTrig;
        string m_Desc;
        ushort m_TestSigFreq;
        Amp_t[] m_Amps;
        Stim_t[] m_Stims;

        /// <summary>
        /// Low-pass cutoffs in descending order; LookupLP depends on this order.
        /// </summary>
        ushort[] m_LowPassLookup = new ushort[] { 20000, 15000, 12000, 10000, 7500, 6000, 5000, 4000, 3000, 2000, 1500, 1200, 1000, 900, 800, 700, 600, 550, 500, 450, 400, 350, 300, 250, 225 };
        /// <summary>
        /// High-pass cutoffs in ascending order; LookupHP depends on this order.
        /// </summary>
        ushort[] m_HighPassLookup = new ushort[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 15, 20, 25, 30, 40, 50, 75, 100 };

        public override string ParseString(string Text) 
        {
            // Tabs become spaces before tokenising, so both separators give the same arguments.
            Text = Text.Replace('\t', ' ');
            Tokenise(Text);
            string Response;
            switch (Tokens.Cmd)
            {
                case "DATE":
                    Response = "Version 0.0 Date April 03 2013 Time 14:50:41\r";
                    return Response;

                case "VER":
                    Response = "0.0\r";
                    return Response;

                case "OBVAVIA":
                    Response = "Y519\r";
                    return Response;

                case "TYPE":
                    Response = "41\r";
                    return Response;

                case "HWREV":
                    Response = "-\r";
                    return Response;

                case "CHANNELS":
                    ushort CH = NUM_CHANNELS;
                    Response = CH.ToString() + "\r";
                    return Response;

                case "SERIAL":
                    Response = "0\r";
                    return Response;

                // Reads or sets the station. Values 0 to NUM_CHANNELS inclusive are accepted, a
                // wider range than channel arguments allow. Values that fail to parse give E,3.
                case "STATION":
                    switch (Tokens.Argc)
                        {
                            case 0:
                            return m_Station.ToString(new CultureInfo("en-US")) + "\r";

                            case 1:
                            try
                            {
                                ushort Stat = Convert.ToUInt16(Args[0], new CultureInfo("en-US"));
                                if (Stat <= NUM_CHANNELS)
                                {
                                    m_Station = Stat;
                                    Response = "A\r";
                                }
                                else
                                    Response = "E,3\r";
                            }
                            catch
                            {
                                Response = "E,3\r";
                            }
                            return Response;
                            default:
                            return "E,2\r";
                        }

                // One argument reads a channel's DAC value and two set it. In the set path the
                // number is parsed before the channel, so a bad number gives E,4 whichever channel
                // was named.
                case "DAC":
                    switch (Tokens.Argc)
                    {
                        case 1:
                        try
                        {
                            ushort stim = WhichChannel(Args[0]);
                            if (stim == INVALID_ARG)
                            {
                                Response = "E,3\r";
                                return Response;
                            }
                            else
                                Response = m_Stims[stim].DACValue.ToString() + "\r";
                        }
                        catch
                        {
                            Response = "E,3\r";
                        }
                        return Response;

                        case 2:
                        try
                        {
                            double DAC = Convert.ToDouble(Args[1], new CultureInfo("en-US"));
                            ushort stim = WhichChannel(Args[0]);
                            if (stim == INVALID_ARG)
                            {
                                Response = "E,3\r";
                                return Response;
                            }
                            else
                                SetDACValue(stim, DAC);
                        }
                        catch
                        {
                            Response = "E,4\r";
                            return Response;
                        }
                        Response = "A\r";
                        return Response;

                        default:
                        return "E,2\r";
                    }
                
                case "SOURCE":
                    switch (Tokens.Argc)
                    {
                        case 1:
                        try
                        {
                            ushort stimS = WhichChannel(Args[0]);
                            if (stimS == INVALID_ARG)
                            {
                                Response = "E,3\r";
                                return Response;
                            }
                            // The source is reported as the numeric value of its DAC_Source_t
                            // member.
                            UInt16 src = Convert.ToUInt16(m_Stims[stimS].Source);
                            Response = src.ToString() + "\r";
                        }
                        catch
                        {
                            Response = "E,3\r";
                        }
                        return Response;

                        case 2:
                        try
                        {
                            // The parsed number is cast straight to DAC_Source_t.
                            Int16 Source = Convert.ToInt16(Args[1], new CultureInfo("en-US"));
                            ushort stimS = WhichChannel(Args[0]);
                            if (stimS == INVALID_ARG)
                            {
                                Response = "E,3\r";
                                return Response;
                            }
                            else
                                SetDAC(stimS, (DAC_Source_t)(Source));
                        }
                        catch
                        {
                            Response = "E,4\r";
                            return Response;
                        }
                        Response = "A\r";
                        return Response;

                        default:
                        return "E,2\r";
                    }
                
                // Reads or sets the current/voltage mode; 1 means current. Any nonzero value given
                // to a set selects current.
                case "CURRENT":
                    switch (Tokens.Argc)
                    {
                        case 1:
                        try
                        {
                            ushort stimN = WhichChannel(Args[0]);
                            if (stimN == INVALID_ARG)
                            {
                                Response = "E,3\r";
                                return Response;
                            }
                            if (m_Stims[stimN].CurrentNVoltage)
                                Response = "1\r";
                            else
                                Response = "0\r";
                        }
                        catch
                        {
                            Response = "E,3\r";
                        }
                        return Response;

                        case 2:
                        try
                        {
                            Int16 CurrNVolt = Convert.ToInt16(Args[1], new CultureInfo("en-US"));
                            ushort stimN = WhichChannel(Args[0]);
                            if (stimN == INVALID_ARG)
                            {
                                Response = "E,3\r";
                                return Response;
                            }
                            if (CurrNVolt == 0)
                                SetCurrentNotVoltage(stimN, false);
                            else
                                SetCurrentNotVoltage(stimN, true);
                        }
                        catch
                        {
                            Response = "E,4\r";
                            return Response;
                        }
                        Response = "A\r";
                        return Response;

                        default:
                        return "E,2\r";
                    }

                // One argument reads a channel's trigger as "source edge duration"; after Connect
                // this gives "N R 100". Letters absent from the switches below come back as U.
                case "TRIGGER":

                    switch (Tokens.Argc)
                    {
                        case 1:
                        try
                        {
                            ushort stimT = WhichChannel(Args[0]);
                            if (stimT == INVALID_ARG)
                            {
                                Response = "E,3\r";
                                return Response;
                            }
                            string src = "";
                            switch (m_Stims[stimT].TrigSource)
                            {
                                case TrigSource_t.TRIG_0:
                                    src = "0";
                                    break;
                                case TrigSource_t.TRIG_1:
                                    src = "1";
                                    break;
                                case TrigSource_t.TRIG_2:
                                    src = "2";
                                    break;
                                case TrigSource_t.TRIG_3:
                                    src = "3";
                                    break;
                                case TrigSource_t.TRIG_AUTO:
                                    src = "A";
                                    break;
                                case TrigSource_t.TRIG_NONE:
                                    src = "N";
                                    break;
                                default:
                                    src = "U";
                                    break;
                            }

                            string edge = "";
                            switch (m_Stims[stimT].Edge)
                            {
                                case Edge_t.Edge_RISING:
                                    edge = "R";
                                    break;
                                case Edge_t.Edge_FALLING:
                                    edge = "F";
                                    break;
                                case Edge_t.Edge_ACTIVEHIGH:
                                    edge = "H";
                                    break;
                                case Edge_t.Edge_ACTIVELOW:
                                    edge = "L";
                                    break;
                                case Edge_t.Edge_NONE:
                                    edge = "N";
                                    break;
                                default:
                                    edge = "U";
                                    break;
                            }
                            Response = src + " " + edge + " " + m_Stims[stimT].Duration.ToString(new CultureInfo("en-US")) + "\r";
                        }
                        catch
                        {
                            Response = "E,3\r";
                        }

                        return Response;

                        // Two to four arguments set, in order, the source, edge and duration.
                        // Unrecognised letters are stored as the UNKNOWN members.
                        case 2:
                        case 3:
                        case 4:

                        try
                        {
                        ushort stim = WhichChannel(Args[0]);
                        TrigSource_t src = TrigSource_t.TRIG_UNKNOWN;
                        if (Tokens.Argc > 1)
                        {
                            switch (Args[1])
                            {
                                case "0":
                                    src = TrigSource_t.TRIG_0;
                                    break;
                                case "1":
                                    src = TrigSource_t.TRIG_1;
                                    break;
                                case "2":
                                    src = TrigSource_t.TRIG_2;
                                    break;
                                case "3":
                                    src = TrigSource_t.TRIG_3;
                                    break;
                                case "A":
                                    src = TrigSource_t.TRIG_AUTO;
                                    break;
                                case "N":
                                    src = TrigSource_t.TRIG_NONE;
                                    break;
                                default:
                                    src = TrigSource_t.TRIG_UNKNOWN;
                                    break;
                            }
                        }
                        Edge_t edge = Edge_t.Edge_UNKNOWN;
                        if (Tokens.Argc > 2)
                        {
                            switch (Args[2])
                            {
                                case "R":
                                    edge = Edge_t.Edge_RISING;
                                    break;
                                case "F":
                                    edge = Edge_t.Edge_FALLING;
                                    break;
                                case "H":
                                    edge = Edge_t.Edge_ACTIVEHIGH;
                                    break;
                                case "L":
                                    edge = Edge_t.Edge_ACTIVELOW;
                                    break;
                                case "N":
                                    edge = Edge_t.Edge_NONE;
                                    break;
                                default:
                                    edge = Edge_t.Edge_UNKNOWN;
                                    break;
                            }
                        }
                        ushort duration = 0;
                        if (Tokens.Argc > 3)
                            duration = Convert.ToUInt16(Args[3], new CultureInfo("en-US"));
                        // The argument count is passed as Num, so SetTrigger only changes the
                        // fields that were supplied. For example, "TRIGGER 1 A" changes just the
                        // source, while "TRIGGER A 2 F 50" sets all three on every channel.
                        SetTrigger(stim, Convert.ToUInt16(Tokens.Argc), src, edge, duration);
                        Response = "A\r";
                        return Response;
                        }
                        catch
                        {
                            Response = "E,3\r";
                        }
                        return Response;

                        default:
                        return "E,2\r";
                    }

                // Reads or sets the automatic trigger delay as an unsigned integer.
                case "AUTO":
                    switch (Tokens.Argc)
                    {
                        case 0:
                            return m_AutoDelay.ToString() + "\r";

                        case 1:
                        try
                        {
                            uint DelayIn = Convert.ToUInt32(Args[0], new CultureInfo("en-US"));
                                m_AutoDelay = DelayIn;
                        }
                        catch
                        {
                            Response = "E,3\r";
                            return Response;
                        }
                            Response = "A\r";
                            return Response;

                        default:
                            return "E,2\r";
                    }

                // Reads or sets the auto-trigger flag; any nonzero integer turns it on. Other
                // argument counts answer A without any change, as several commands below also do.
                case "AUTORUN":
                    switch (Tokens.Argc)
                    {
                        case 0:
                            if (m_AutoTrig)
                                return "1\r";
                            else
                                return "0\r";

                        case 1:
                            Int16 StartFlag;
                            if (!Int16.TryParse(Args[0], NumberStyles.Integer, new CultureInfo("en-US"), out StartFlag))
                                return "E,3\r";
                            if (StartFlag == 0)
                                m_AutoTrig = false;
                            else
                                m_AutoTrig = true;
                            Response = "A\r";
                            return Response;

                        default:
                            Response = "A\r";
                            return Response;
                    }

                case "GAIN":
                    switch (Tokens.Argc)
                    {
                        // Reads require a single real channel; "A", "N" and invalid all come out
                        // at or above NUM_CHANNELS and are rejected.
                        case 1:
                            ushort stimGN = WhichChannel(Args[0]);
                            if (stimGN >= NUM_CHANNELS)
                                return "E,3\r";
                            else
                                return m_Amps[stimGN].m_MainGain.ToString() + "\r";

                        // Sets are rejected only for an invalid channel. With "N" (NONE_ARG) the
                        // loop matches no channel, so nothing changes and A is still returned.
                        case 2:
                            ushort stimG = WhichChannel(Args[0]);
                            if (stimG == INVALID_ARG)
                                return "E,3\r";
                            ushort GainToSet;
                            if (!UInt16.TryParse(Args[1], out GainToSet))
                                return "E,4\r";
                            // Only these discrete main gains are accepted; any other value gives
                            // E,4.
                            switch (GainToSet)
                            {
                                case 0:
                                case 1:
                                case 2:
                                case 5:
                                case 10:
                                case 20:
                                case 50:
                                case 100:
                                    for (int i = 0; i < NUM_CHANNELS; i++)
                                        if (stimG == ALL_ARG || stimG == i)
                                            m_Amps[i].m_MainGain = GainToSet;
                                    return "A\r";
                                default:
                                    return "E,4\r";
                            }

                        default:
                            Response = "A\r";
                            return Response;
                    }

                case "PREGAIN":
                    switch (Tokens.Argc)
                    {
                        case 1:
                            ushort stPGN = WhichChannel(Args[0]);
                            if (stPGN >= NUM_CHANNELS)
                                return "E,3\r";
                            else
                                return m_Amps[stPGN].m_PreGain.ToString() + "\r";

                        case 2:
                            ushort stPG = WhichChannel(Args[0]);
                            if (stPG == INVALID_ARG)
                                return "E,3\r";
                            ushort PreGToSet;
                            if (!UInt16.TryParse(Args[1], out PreGToSet))
                                return "E,4\r";
                            // Pre-gain accepts only 10 or 100.
                            switch (PreGToSet)
                            {
                                case 10:
                                case 100:
                                    for (int i = 0; i < NUM_CHANNELS; i++)
                                        if (stPG == ALL_ARG || stPG == i)
                                            m_Amps[i].m_PreGain = PreGToSet;
                                    return "A\r";
                                default:
                                    return "E,4\r";
                            }

                        default:
                            Response = "A\r";
                            return Response;
                    }

                // Reads or sets the high-pass cutoff. Sets are snapped by LookupHP to the table.
                case "HP":
                    switch (Tokens.Argc)
                    {
                        case 1:
                            ushort stHPN = WhichChannel(Args[0]);
                            if (stHPN >= NUM_CHANNELS)
                                return "E,3\r";
                            else
                                return m_Amps[stHPN].m_HighPassFreq.ToString(new CultureInfo("en-US")) + "\r";
                        case 2:
                            ushort stHP = WhichChannel(Args[0]);
                            if (stHP == INVALID_ARG)
                                return "E,3\r";
                            ushort HPFToSet;
                            if (!UInt16.TryParse(Args[1], NumberStyles.Integer, new CultureInfo("en-US"), out HPFToSet))
                                return "E,4\r";
                            for (int i = 0; i < NUM_CHANNELS; i++)
                                if (stHP == ALL_ARG || stHP == i)
                                    m_Amps[i].m_HighPassFreq = LookupHP(HPFToSet);
                            Response = "A\r";
                            return Response;

                        default:
                            Response = "A\r";
                            return Response;
                    }

                // Reads or sets the low-pass cutoff, snapped by LookupLP. For example, "LP 0 1100"
                // stores 1000.
                case "LP":
                    switch (Tokens.Argc)
                    {
                        case 1:
                            ushort stLPN = WhichChannel(Args[0]);
                            if (stLPN >= NUM_CHANNELS)
                                return "E,3\r";
                            else
                                return m_Amps[stLPN].m_LowPassFreq.ToString(new CultureInfo("en-US")) + "\r";

                        case 2:
                            ushort stLP = WhichChannel(Args[0]);
                            if (stLP == INVALID_ARG)
                                return "E,3\r";
                            ushort LPFToSet;
                            if (!UInt16.TryParse(Args[1], NumberStyles.Integer, new CultureInfo("en-US"), out LPFToSet))
                                return "E,4\r";
                            for (int i = 0; i < NUM_CHANNELS; i++)
                                if (stLP == ALL_ARG || stLP == i)
                                    m_Amps[i].m_LowPassFreq = LookupLP(LPFToSet);
                            Response = "A\r";
                            return Response;

                        default:
                            Response = "A\r";
                            return Response;
                    }

                // Reports the high-pass table entry at the given index, or -1 when the index is
                // past the end; for example, HPF 11 gives 12. Other argument counts answer A.
                case "HPF":
                    if (Tokens.Argc == 1)
                    {
                        ushort fidx;
                        if (!UInt16.TryParse(Args[0], NumberStyles.Integer, new CultureInfo("en-US"), out fidx))
                            return "E,4\r";
                        if(fidx < m_HighPassLookup.Count())
                            return m_HighPassLookup[fidx].ToString(new CultureInfo("en-US")) + "\r";
                        else
                            return "-1\r";
                    }
                    else
                        return "A\r";

                // Reports the low-pass table entry at an index, for example LPF 3 gives 10000, or
                // -1 past the end.
                case "LPF":
                    if (Tokens.Argc == 1)
                    {
                        ushort fidx;
                        if (!UInt16.TryParse(Args[0], NumberStyles.Integer, new CultureInfo("en-US"), out fidx))
                            return "E,4\r";
                        if (fidx < m_LowPassLookup.Count())
                            return m_LowPassLookup[fidx].ToString(new CultureInfo("en-US")) + "\r";
                        else
                            return "-1\r";
                    }
                    else
                        return "A\r";

                // Always reports zero ADC offsets for the four channels.
                case "OFFSETADC":
                    return "0 0 0 0\r";

                // With no arguments it lists the four channel offsets separated by spaces, with a
                // trailing space before the carriage return. One argument reads a single channel
                // and two set it.
                case "OFFSETDAC":
                    switch (Tokens.Argc)
                    {
                        case 0:
                            string OffsetResponse = "";
                            for (int i = 0; i < NUM_CHANNELS; i++)
                                OffsetResponse += m_Amps[i].m_Offset.ToString(new CultureInfo("en-US")) + " ";
                            OffsetResponse += "\r";
                            return OffsetResponse;

                        case 1:
                            ushort ostim = WhichChannel(Args[0]);
                            if (ostim >= NUM_CHANNELS)
                                return "E,3\r";
                            else
                                return m_Amps[ostim].m_Offset.ToString(new CultureInfo("en-US")) + "\r";

                        case 2:
                            ushort odstim = WhichChannel(Args[0]);
                            if (odstim == INVALID_ARG)
                                return "E,3\r";
                            Int16 oddac = 0;
                            try
                            {
                                oddac = Convert.ToInt16(Args[1]);
                                // Offsets are limited to the range -2000 to 2000 inclusive; values
                                // outside it, or values that fail to parse, give E,4.
                                if ((oddac < -2000) || (oddac > 2000))
                                {
                                    Response = "E,4\r";
                                    return Response;
                                }
                                else
                                    m_Amps[odstim].m_Offset = oddac;
                            }
                            catch
                            {
                                Response = "E,4\r";
                                return Response;
                            }
                            Response = "A\r";
                            return Response;

                        default:
                            return "A\r";
                    }

                // Reads or sets the volume of speaker 0 or 1. WhichChannel maps "A", "N" and
                // channel numbers above 1 to values over 1, so they are rejected with E,3.
                case "VOLUME":
                    switch (Tokens.Argc)
                    {
                        case 1:
                            ushort Speaker = WhichChannel(Args[0]);
                            if (Speaker > 1)
                                return "E,3\r";
                            return m_Volume[Speaker].ToString(new CultureInfo("en-US")) + "\r";

                        case 2:
                            ushort Spk = WhichChannel(Args[0]);
                            if (Spk > 1)
                                return "E,3\r";
                            ushort Vol;
                            if (!UInt16.TryParse(Args[1], out Vol))
                                return "E,4\r";
                            m_Volume[Spk] = Vol;
                            Response = "A\r";
                            return Response;

                        default:
                            return "A\r";
                    }

                case "UID":
                    return "DEMO\r";

                case "DESC":
                    switch (Tokens.Argc)
                    {
                        case 0:
                            // The description is returned without a carriage return, and as an
                            // empty string if it is null.
                            return m_Desc ?? "";

                        case 1:
                            m_Desc = Args[0];
                            Response = "A\r";
                            return Response;

                        default:
                            return "A\r";
                    }

                // Reads or sets the test signal frequency as an unsigned 16-bit value.
                case "SIG":
                    switch (Tokens.Argc)
                    {
                        case 0:
                            return m_TestSigFreq.ToString(new CultureInfo("en-US")) + "\r";

                        case 1:
                            ushort FreqIn;
                            if (!UInt16.TryParse(Args[0], out FreqIn))
                                return "E,4\r";
                                m_TestSigFreq = FreqIn;
                            Response = "A\r";
                            return Response;

                        default:
                            return "A\r";
                    }

                case "RES":
                    return "A\r";

                // This label matches only the token "ADC:" with its colon, and always answers
                // 1000.
                case "ADC:":
                    return "1000\r";

                // Unknown commands get E,1, sent without the carriage return that other replies
                // carry.
                default:
                    return "E,1";
            }
        }

        /// <summary>
        /// Maps a channel argument to a code: "A" to ALL_ARG and "N" to NONE_ARG. Numbers 0–3 map
        /// to themselves, and anything else, including text that fails to parse, maps to
        /// INVALID_ARG; for example, "5" gives 6.
        /// </summary>
        ushort WhichChannel(string arg)
        {
            if (arg == "A")
                return ALL_ARG;
            if (arg == "N")
                return NONE_ARG;
            try
            {
                ushort WhichChan = Convert.ToUInt16(arg, new CultureInfo("en-US"));
                if (WhichChan < NUM_CHANNELS)
                    return WhichChan;
                else
                    return INVALID_ARG;
            }
            catch
            {
                return INVALID_ARG;
            }
        }

        /// <summary>
        /// Walks the descending table and returns the first cutoff not above the request, which is
        /// the highest available cutoff at or below it. For example, 1100 gives 1000. Requests
        /// below 225 give 0.
        /// </summary>
        ushort LookupLP(UInt32 Freq)
        {
            for (int i = 0; i < m_LowPassLookup.Count();i++)
            {
                if (Freq >= m_LowPassLookup[i])
                    return m_LowPassLookup[i];
            }
            return 0;
        }
        
        /// <summary>
        /// Walks the ascending table and returns the first cutoff at or above the request. For
        /// example, 11 gives 12. Requests above 100 give 0.
        /// </summary>
        ushort LookupHP(UInt32 Freq)
        {
            for (int i = 0; i < m_HighPassLookup.Count(); i++)
            {
                if (Freq <= m_HighPassLookup[i])
                    return m_HighPassLookup[i];
            }
            return 0;
        }

        /// <summary>
        /// ALL_ARG writes every channel. Any other code except INVALID_ARG is used directly as an
        /// index into m_Stims.
        /// </summary>
        void SetDAC(ushort WhichChannel, DAC_Source_t Value)
        {
            if (WhichChannel == ALL_ARG)
            {
                for (int i = 0; i < NUM_CHANNELS; i++)
                    m_Stims[i].Source = Value;
            }
            else if (WhichChannel != INVALID_ARG)
                m_Stims[WhichChannel].Source = Value;
        }

        void SetCurrentNotVoltage(ushort WhichChannel, bool Value)
        {
            if (WhichChannel == ALL_ARG)
            {
                for (int i = 0; i < NUM_CHANNELS; i++)
                    m_Stims[i].CurrentNVoltage = Value;
            }
            else if (WhichChannel != INVALID_ARG)
                m_Stims[WhichChannel].CurrentNVoltage = Value;
        }

        void SetDACValue(ushort WhichChannel, double Value)
        {
            if (WhichChannel == ALL_ARG)
            {
                for (int i = 0; i < NUM_CHANNELS; i++)
                    m_Stims[i].DACValue = Value;
            }
            else if (WhichChannel != INVALID_ARG)
                m_Stims[WhichChannel].DACValue = Value;
        }

        /// <summary>
        /// Num is the command's argument count including the channel, so a count above 1 writes the
        /// source, above 2 the edge, and above 3 the duration.
        /// </summary>
        void SetTrigger(ushort WhichChannel, ushort Num, TrigSource_t Src, Edge_t Edge, ushort Duration)
        {
            if (WhichChannel == ALL_ARG)
                for (int i = 0; i < NUM_CHANNELS; i++)
                {
                    if (Num > 1) m_Stims[i].TrigSource = Src;
                    if (Num > 2) m_Stims[i].Edge = Edge;
                    if (Num > 3) m_Stims[i].Duration = Duration;
                }
            else if (WhichChannel != INVALID_ARG)
            {
                if (Num > 1) m_Stims[WhichChannel].TrigSource = Src;
                if (Num > 2) m_Stims[WhichChannel].Edge = Edge;
                if (Num > 3) m_Stims[WhichChannel].Duration = Duration;
            }
        }

    }
}
