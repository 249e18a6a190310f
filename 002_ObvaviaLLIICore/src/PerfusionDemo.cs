/*
 * Simulates a perfusion controller that answers text commands and plays back a downloaded valve
 * program on a 100 ms timer. ParseString dispatches each command while holding the m_Working lock.
 * INFO opens a download, repeated NEXT calls append timed steps to m_StateAtTime, END closes it,
 * and START hands the table to Timer_Tick. Timer_Tick counts tenths of a second and advances
 * m_Step when the current step's cumulative end time is reached. When it meets a zero-time
 * terminator it falls back to the idle valve pattern in entry 0; the remaining commands read or
 * write simple stored settings.
 */
using System;
using System.IO.Ports;
using System.Timers;
using System.Globalization;

namespace Obvavia.LLII_Core
{
    class PerfusionDemo : Demo
    {
        public override string Port { get { return m_Port; } }
        /// <summary>
        /// The baud argument is not used. Entry 0 of the step table is seeded with pump speed 150,
        /// and the timer is started so that playback can run as soon as START arrives.
        /// </summary>
        public override bool Connect(string port, int baud)
        {
            m_Port = port;
            m_LastValves = 0x01;
            m_PumpSpeed = 150;
            m_StateAtTime[0].PumpSpeed = 150;
            // 100 ms per tick, which is why m_SystemTime counts tenths of a second.
            m_Timer.Interval = 100;
            m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick);
            m_Timer.Start();
            return true;
        }


        /// <summary>
        /// Runs on each timer tick. Unless a program is running, LastValves keeps the current
        /// m_LastValves, so a pattern set by VALVE/TEST stays in place between runs.
        /// </summary>
        void Timer_Tick(object sender, EventArgs e)
        {
            UInt16 LastValves = m_LastValves;

            m_SystemTime++;

            if (m_Started)
            {
                // TimeSecs holds cumulative seconds since START. For example, with step 1 ending
                // at 5 s, tick 50 gives 50/10 = 5, so playback moves to step 2. At most one step
                // is advanced per tick.
                if (m_StateAtTime[m_Step].TimeSecs <= m_SystemTime/10)
                    m_Step++;
                // Next always zeroes the entry after the last written step, so a zero TimeSecs
                // past step 1 marks the end of the program. The m_Step > 1 test keeps the unused
                // time of entry 0 from counting.
                if ((m_StateAtTime[m_Step].TimeSecs == 0) && (m_Step > 1))
                {
                    m_Step = 0;
                    m_Started = false;
                    // At the end of the program the valves return to the idle pattern that IDLE
                    // stored in entry 0.
                    LastValves = m_StateAtTime[0].Valves;
                }
            }

            if (m_Started)
                LastValves = m_StateAtTime[m_Step].Valves;

            if (m_LastValves != LastValves)
            {
                m_LastValves = LastValves;
            }

        }

        /// <summary>
        /// Unknown commands fall through the switch and echo the input text unchanged, because
        /// Response is preset to Text.
        /// </summary>
        public override string ParseString(string Text)
        {
            string Response;
            lock (m_Working)
            {
                Response = Text;
                Tokenise(Text);
                switch(Tokens.Cmd)
                {
                    case "RESET":
                        Response = "A";
                        break;
                    case "TYPE":
                        Response = "24";
                        break;
                    case "DATE":
                        Response = "Version 2.14\tDate 2011-08-21\tTime 9:00";
                        break;
                    case "VER":
                        Response = "2.14";
                        break;
                    case "INFO":
                        Response = Info();
                        break;
                    case "PUMP":
                        Response = Pump();
                        break;
                    case "NEXT":
                        Response = Next();
                        break;
                    case "END":
                        Response = End();
                        break;
                    case "IDLE":
                        Response = IdleState();
                        break;
                    case "START":
                        Response = ValveStart();
                        break;
                    case "STOP":
                        Response = ValveStop();
                        break;
                    case "KILL":
                        Response = Kill();
                        break;
                    case "LIMIT":
                        Response = "P";
                        break;
                    case "?":
                        Response = Help();
                        break;
                    case "LOW":
                        Response = SetLow();
                        break;
                    case "PIPE":
                        Response = SetPipe();
                        break;
                    case "VALVE":
                    case "TEST":
                        Response = SetTest();
                        break;
                    case "ID":
                        Response = "10";
                        break;
                    case "DRUG":
                        Response = SetDrugSpeed();
                        break;
                    case "DESC":
                        Response = "Demo Perfusion";
                        break;
                    case "SPEED":
                        Response = StoredSpeeds();
                        break;
                }
            }

            return Response;
        }

        /// <summary>
        /// One program step: the cumulative end time in seconds, the valve bit pattern, the pump
        /// speed captured at download, and the low byte of the valve pattern.
        /// </summary>
        private struct TimeState_t
        {
            public uint TimeSecs;
            public ushort Valves;
            public UInt32 PumpSpeed;
            public UInt16 RecValue;
        }

        private string m_Port = "";
        /// <summary>
        /// Index 0 is the idle state and indices 1 onward are the downloaded steps. A zero TimeSecs
        /// after step 1 terminates the program.
        /// </summary>
        private TimeState_t[] m_StateAtTime = new TimeState_t[100];
        uint m_SystemTime = 0;  //0.1s
        UInt16 m_LastValves = 0;
        UInt16 m_LastTwoWay = 0;

        UInt32 m_PumpSpeed = 100;
        UInt16 m_LowPower = 9;
        UInt16 m_PipeSize = 1;

        UInt32 m_Download_PumpSpeed = 0;
        /// <summary>
        /// Write cursor used by Next during a download, separate from m_Step, which is the playback
        /// cursor used by Timer_Tick.
        /// </summary>
        ushort m_TheStep = 0;
        UInt16 m_Step = 0;

        bool m_Downloading = false;
        bool m_Started = false;
        UInt16[] m_Speeds = new UInt16[8];

        uint m_DrugSpeed = 150;

        object m_Working = new object();

        Timer m_Timer = new Timer();

        /// <summary>
        /// With one argument it reads the entry for index Args[0]; with two it stores Args[1] at
        /// that index. The array holds indices 0–7, and any other argument count just answers A.
        /// </summary>
        private string StoredSpeeds()
        {
            if (Tokens.Argc == 1)
            {
                int Stp = Convert.ToInt32(Args[0], new CultureInfo("en-US"));
                return m_Speeds[Stp].ToString(new CultureInfo("en-US"));
            }
            if (Tokens.Argc == 2)
            {
                int Stp = Convert.ToInt32(Args[0], new CultureInfo("en-US"));
                UInt16 Spd = Convert.ToUInt16(Args[1], new CultureInfo("en-US"));
                m_Speeds[Stp] = Spd;
            }
            return "A";
        }

        /// <summary>
        /// With one argument it sets a speed; with none it reports the speed of the step now
        /// playing, which is entry 0 when idle.
        /// </summary>
        private string Pump()
        {
            if(Tokens.Argc==1)
            {
                // During a download the value only changes the speed stamped onto subsequent NEXT
                // steps. Otherwise it changes the live speed and the idle entry.
                if(m_Downloading)
                    m_Download_PumpSpeed = Convert.ToUInt16(Args[0], new CultureInfo("en-US"));
                else
                {
                    m_PumpSpeed = Convert.ToUInt32(Convert.ToDouble(Args[0]), new CultureInfo("en-US"));
                    m_StateAtTime[0].PumpSpeed = m_PumpSpeed;
                }
                return "A";

            }
            return m_StateAtTime[m_Step].PumpSpeed.ToString(new CultureInfo("en-US"));
        }

        /// <summary>
        /// Starts a download. Resetting m_TheStep makes the next NEXT write step 1, and the
        /// download speed starts from the current pump speed.
        /// </summary>
        private string Info()
        {
            if(Tokens.Argc==0)
            {
                m_Downloading = true;
                m_TheStep = 0;
                m_Download_PumpSpeed = m_PumpSpeed;
                return "A";
            }
            return "E";
        }

        /// <summary>
        /// Closes the download. The step table and m_TheStep are kept, so START can run what was
        /// loaded.
        /// </summary>
        private string End()
        {
            if(Tokens.Argc==0)
            {
                m_Downloading = false;
                return "A";
            }
            return "E";
        }

        /// <summary>
        /// Arguments are the valve pattern, minutes and optional seconds. Each step's end time adds
        /// to the previous one. For example, with the previous step at 30 s, "NEXT 5 2 10" stores
        /// 30 + 120 + 10 = 160 s with valves 5.
        /// </summary>
        private string Next()
        {
            UInt16 Secs1 = 0;
            UInt16 Seconds;
            UInt32 Mins;

            if(Tokens.Argc==3)
            {
                Secs1 = Convert.ToUInt16(Args[2], new CultureInfo("en-US"));
            }
            if(Tokens.Argc > 1)
            {
                uint Secs = m_StateAtTime[m_TheStep].TimeSecs;
                m_TheStep++;

                // With 100 entries, step 98 is the last one that still leaves room for the zeroed
                // terminator at index 99.
                if(m_TheStep == 99)
                    return "E";

                Seconds = Convert.ToUInt16(Args[0], new CultureInfo("en-US"));
                Mins = Convert.ToUInt16(Args[1], new CultureInfo("en-US"));
                m_StateAtTime[m_TheStep].TimeSecs = Secs + (Mins * 60) + Secs1;
                m_StateAtTime[m_TheStep].Valves = Seconds;
                m_StateAtTime[m_TheStep].PumpSpeed = m_Download_PumpSpeed;
                m_StateAtTime[m_TheStep].RecValue = Convert.ToUInt16(Seconds & 0xFF);
                // Zeroing the following entry marks the current end of the program for Timer_Tick.
                m_StateAtTime[m_TheStep + 1].TimeSecs = 0;
                m_StateAtTime[m_TheStep + 1].Valves = 0;
                m_StateAtTime[m_TheStep + 1].PumpSpeed = 0;
                m_StateAtTime[m_TheStep + 1].RecValue = 0;
            }
            return "A";
        }

        /// <summary>
        /// Sets the valve pattern of entry 0, which Timer_Tick restores when a program finishes.
        /// </summary>
        private string IdleState()
        {
            if (Tokens.Argc == 1 )
            {
                m_StateAtTime[0].Valves = Convert.ToUInt16(Args[0]);
                return "A";
            }
            return "E";
        }

        /// <summary>
        /// Answers "?". While running it reports seconds elapsed, step and valves. When idle it
        /// reports zeros and a combined value; for example, two-way 1 with valves 4 gives 1*256 + 4
        /// = 260.
        /// </summary>
        private string Help()
        {
            if (m_Started)
            {
                return m_SystemTime/10 +"\t" + m_Step + "\t" + m_StateAtTime[m_Step].Valves;
            }
            return "0" + "\t0\t" + (m_LastTwoWay*256+m_LastValves);
        }

        private string ValveStart()
        {
            if (!m_Started)
            {
                // START is ignored until at least one step has been downloaded. Playback begins at
                // step 1 with the clock reset.
                if (m_TheStep > 0)
                {
                    m_Started = true;
                    m_SystemTime = 0;
                    m_Step = 1;
                }
            }
            return "A";
        }

        private string ValveStop()
        {
            if (m_Started)
            {
                m_Started = false;
                m_SystemTime = 0;
                m_Step = 0;
            }
            return "A";
        }

        /// <summary>
        /// Like STOP, but it also zeroes the live pump speed.
        /// </summary>
        private string Kill()
        {
            if (m_Started)
            {
                m_Started = false;
                m_SystemTime = 0;
                m_Step = 0;
            }
            m_PumpSpeed = 0;
            return "A";
        }

        /// <summary>
        /// An optional second argument sets m_LastTwoWay. The first selects a pattern: 1–8 sets one
        /// bit (3 gives 0x04), 101–104 shifts 0x11 (102 gives 0x22), 201–202 shifts 0x55 (202 gives
        /// 0xAA), and 0 clears every bit. Other numbers leave the pattern unchanged but still
        /// answer A.
        /// </summary>
        private string SetTest()
        {
            ushort b1 = 0x00;
            int argc = Tokens.Argc;
            if (argc > 1)
            {
                m_LastTwoWay = Convert.ToUInt16(Convert.ToUInt16(Args[1]), new CultureInfo("en-US"));
            }
            if (argc > 0)
            {
                UInt16 Valve = Convert.ToUInt16(Args[0]);
                UInt16 ByteNum = Convert.ToUInt16(Valve/100);

                if (Valve>0)
                {
                    if (ByteNum==0)
                    {
                        if(Valve<9)
                            m_LastValves = Convert.ToUInt16(b1 + (1 << (Valve - 1)));
                    }
                    else if(ByteNum==1)
                    {
                        if(Valve<105)
                            m_LastValves = Convert.ToUInt16(b1 + (0x11 << (Valve - 101)));
                    }
                    else if(ByteNum==2)
                        if(Valve<203)
                            m_LastValves = Convert.ToUInt16(b1 + (0x55 << (Valve - 201)));
                }
                else
                {
                    m_LastValves = 0;
                }
                return "A";
            }

            else if(Tokens.Argc==0)
            {
                // With no arguments the command reads back the current valve pattern.
                return m_LastValves.ToString();
            }
            return "E";
        }


        /// <summary>
        /// One or two arguments both set the speed from the first argument; three or more are
        /// rejected.
        /// </summary>
        private string SetDrugSpeed()
        {
            switch(Tokens.Argc)
            {
                case 0:
                return m_DrugSpeed.ToString();
                case 1:
                case 2:
                m_DrugSpeed = Convert.ToUInt32(Args[0], new CultureInfo("en-US"));
                return "A";
            }
            return "E";
        }

        private string SetLow()
        {
            switch(Tokens.Argc)
            {
                case 0:
                    return m_LowPower.ToString();
                case 1:
                    m_LowPower = Convert.ToUInt16(Args[0], new CultureInfo("en-US"));
                    return "A";
            }
            return "E";
        }

        private string SetPipe()
        {
            switch(Tokens.Argc)
            {
                case 0:
                    return m_PipeSize.ToString(new CultureInfo("en-US"));
                case 1:
                    m_PipeSize = Convert.ToUInt16(Args[0], new CultureInfo("en-US"));
                    return "A";
            }
            return "E";
        }
    }
}
