using System;
using System.Globalization;
using System.Timers;


namespace Obvavia.LLII_Core
{
	/// <summary>
	/// Emulates how the heater device responds and simulates it
	/// </summary>
	public class HeaterDemo : Demo
	{
		#region Private Members

		private string m_Port = "";		
		private const int ROOM_TEMP = 2600;
		private const int HEATER_HISTORY_SIZE = 400;		
		private const int BATH_HISTORY_SIZE = 100;

		private string m_CardVersion = "2.04";
		private int m_HeaterTargetTemp = 3300;
		private int m_HeaterTemp = ROOM_TEMP;
		private int m_BathTemp = ROOM_TEMP;
		private int m_Hkp = 600;			/* heater proportional */
		private int m_Hki = 100;			/* heater integral */
		private int m_Hkd = 100;			/* heater differential */
		private int m_Bkp = 100;			/* bath proportional */
		private int m_Bki = 100;			/* bath integral */
		private int m_Bkd = 100;			/* bath differential */
		private int m_MaxThermalLoss = 1000;	/* max thermal loss from bath to room */
		/// <summary>
		/// Counted in 100 ms timer ticks. The default of 10 reads the heater value from one second
		/// earlier.
		/// </summary>
		private int m_TubeDelay = 10;			/* tube transport current delay 80 = 8 seconds */
		private int m_TargetTemp = 3300;
		private int m_HeaterMaxTemp = 5000;	/* heater max temp */
		private int m_ThisBoardID = 4;
		private double m_Type = 12;
		private int m_Baud = 9600;
		private string m_Description = "Heater";

		// Private (for now) members
		private bool m_Valve = false;				//is the valve open?
		private bool m_BathDry = false;
		private bool m_Enabled = false;
		private int m_Enabled1 = 0;
		private int m_Resistive = 0;
		private double m_Buildup = 0;							/* thermal buildup from heater to bath */
		private UInt16 m_BathReadWrite = 0;
		private UInt16 m_HeaterHistoryWrite=0;
		private bool m_ControlBathFirst = false;
		private int m_BathIntergral = 0;
		private Int16[] m_HeaterTempHistory = new Int16[HEATER_HISTORY_SIZE];
		private UInt16[] m_BathTemperatureHistory = new UInt16[BATH_HISTORY_SIZE];
		private bool m_HistoryInitDone = false;
		private float m_TempDiff = 500;

		// Used to communicate between methods
		private string m_Responce;

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, so Timer_Tick can run
		/// concurrently with ParseString. No lock is shared between them.
		/// </summary>
		private Timer m_Timer = new Timer();
		private bool m_Working = false;

		#endregion


		/// <summary>
		/// Port the device is attached to
		/// </summary>
		public override string Port
		{
			get { return m_Port; }
		}

		/// <summary>
		/// Connect to this device
		/// </summary>
		/// <param name="port">Port to connect to, in device case, null parameter</param>
		/// <param name="baud">Baud device should communicate at, in device case, null parameter</param>
		/// <returns>True if connected</returns>
		public override bool Connect(string port, int baud)
		{
			m_Port = port;
			m_HeaterMaxTemp = 5000;

			//set temperature
			for (int i = 0; i < HEATER_HISTORY_SIZE; i++)
			{
				m_HeaterTempHistory[i] = Convert.ToInt16(m_HeaterTemp);
			}

			m_HistoryInitDone = true;

			//start timer
			m_Timer.Interval = 100;
			// Every Connect call adds another handler, and each added handler runs the simulation
			// step once per tick.
			m_Timer.Elapsed += new ElapsedEventHandler(Timer_Tick);
			m_Timer.Start();

			return true;
		}

		/// <summary>
		/// Timer tick, all operations done on timertick
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Timer_Tick(object sender, EventArgs e)
		{
			// Simulate temperature change of heater and bath
			m_HeaterHistoryWrite++;
			if(m_HeaterHistoryWrite >= HEATER_HISTORY_SIZE)
			{
				m_HeaterHistoryWrite=0;
			}

			m_HeaterTempHistory[m_HeaterHistoryWrite] = Convert.ToInt16(m_HeaterTemp);

			//control the bath
			ControlBath();

			//simulate the bath's behaviour with respect to the heater (ignoring any dependence on the target temp)
			if (m_HeaterTemp > ROOM_TEMP)
			{
				// Above room temperature the heater loses 9 per tick. When heating is on, it gains
				// 15, a net rise of 6 per tick.
				m_HeaterTemp -= 9;
			}

			// Heating stops 10 below the target, and also at the maximum temperature.
			if (m_Enabled && m_HeaterTemp < m_HeaterMaxTemp && m_HeaterTemp < (m_HeaterTargetTemp - 10))
			{
				m_HeaterTemp += 15;
			}

			if (m_BathTemp > ROOM_TEMP)
			{
				m_BathTemp -= 1;
			}

			int diff = m_HeaterTemp - m_BathTemp;
			// 2% of the heater-to-bath difference accumulates per tick. For example, a difference
			// of 700 adds 14, and 14 then moves from heater to bath. A negative difference drives
			// the buildup below zero, and it must climb back above 1 before any transfer happens.
			m_Buildup += (diff * 0.02);

			if (m_Buildup > 1.0)
			{
				// Convert.ToInt32 rounds to the nearest integer, with halves going to even.
				m_BathTemp += Convert.ToInt32(m_Buildup);
				m_HeaterTemp -= Convert.ToInt32(m_Buildup);
				m_Buildup = 0;
			}

			return;
		}

		/// <summary>
		/// This method parses all incoming requests and executes the relevant method associated with them
		/// </summary>
		/// <param name="Text">Text to send to device</param>
		/// <returns>Response from device</returns>
		public override string ParseString(string Text)
		{
			//ensure message handling is reentrant
			if (m_Working)
			{
				// A second caller spins here until the current call's finally clears m_Working.
				do { } while (m_Working);
			}
			else
			{
				m_Working = true;
			}

			string ret;

			try
			{
				// Replace tabs with spaces
				Text = Text.Replace('\t', ' ');

				Tokenise(Text);

				switch (Tokens.Cmd)
				{
					case "DATE":
						MakeDate();
						break;
					case "TEMP":
						Temperature();
						break;
					case "SCALE":
						CalibrateScaleA();
						break;
					case "SAVE":
						Save();
						break;
					case "HP":
						set_hkp();
						break;
					case "HI":
						set_hki();
						break;
					case "HD":
						set_hkd();
						break;
					case "BP":
						set_bkp();
						break;
					case "BI":
						set_bki();
						break;
					case "BD":
						set_bkd();
						break;
					case "MAX":
						setMaxTempLoss();
						break;
					case "?":
						question();
						break;
					case "S":
						ReportState();
						break;
					case "TARGET":
						SetTarget();
						break;
					case "VALVE":
						GetValve();
						break;
					case "PROG":
						Prog();
						break;
					case "ENABLE":
						setEnabled();
						break;
					case "TUBE":
						setTubeDelay();
						break;
					case "HEATMAX":
						HeaterMaxTemp();
						break;
					case "LIMIT":
						ReportLimits();
						break;
					case "VERSION":
						ReportVersionDate();
						break;
					case "VER":
						ReportVersion();
						break;
					case "ID":
						ReportID();
						break;
					case "RESET":
						Reset();
						break;
					case "RES":
						SetResistive();
						break;
					case "TYPE":
						UsageType();
						break;
					case "BUT":
						ACC_Buttons();
						break;
					case "DESC":
						Description();
						break;
					case "BAUD":
						BaudRate();
						break;
				}

				// An unrecognised command leaves m_Responce unchanged, so the previous reply is
				// returned again. Before any command, that reply is null.
				ret = m_Responce;
			}
			finally
			{
				m_Working = false;
			}

			return ret;
		}

		/// <summary>
		/// Control the bath
		/// </summary>
		public void ControlBath()
		{
			int bathSetting;
			int heaterError, bathError;
			Int16 History;

			Int16 History1 = Convert.ToInt16(m_HeaterHistoryWrite - m_TubeDelay);
			
			if (!m_HistoryInitDone)
			{
				return;
			}

			// The index stays in range only for TubeDelay values from 0 to 400. For example, write
			// index 3 with delay 10 gives -7 + 400 = 393.
			if (History1 < 0)
			{
				History1 += HEATER_HISTORY_SIZE;
			}

			// This is a running average weighted 59:1. For example, old 500 with equal delayed
			// heater and bath temperatures gives 59 * 500 / 60 ≈ 491.67.
			m_TempDiff *= 59f;
			m_TempDiff += m_HeaterTempHistory[History1];
			m_TempDiff -= m_BathTemp;
			m_TempDiff /= 60f;
			
			if (m_ControlBathFirst == true)
			{
				m_BathReadWrite = 0;

				while (m_BathReadWrite < BATH_HISTORY_SIZE)
				{
					m_BathTemperatureHistory[m_BathReadWrite] = Convert.ToUInt16(m_BathTemp);
					m_BathReadWrite++;
				}

				m_BathReadWrite = 0;
				m_ControlBathFirst = false;
				return;
			}

			m_BathTemperatureHistory[m_BathReadWrite] = Convert.ToUInt16(m_BathTemp);

			// No it is not an error
			History = Convert.ToInt16(m_BathReadWrite - 10);

			if (History < 0)
			{
				History += BATH_HISTORY_SIZE;
			}

			m_BathReadWrite++;

			if (m_BathReadWrite == BATH_HISTORY_SIZE)
			{
				m_BathReadWrite = 0;
			}

			heaterError = m_TargetTemp - m_BathTemp;
			bathError = m_BathTemperatureHistory[History] - m_BathTemp;
			// Integer arithmetic, so the division truncates toward zero. For example, an integral
			// of 0 and an error of 700 give 700 / 100 = 7.
			m_BathIntergral *= 99;
			m_BathIntergral += heaterError;
			m_BathIntergral /= BATH_HISTORY_SIZE;

			if (m_Bki == 0)
			{
				bathSetting = Convert.ToInt32((((m_Bki * m_BathIntergral) / 10.0f) + (m_Bkd * bathError)) / 10.0f + m_TempDiff + m_TargetTemp);
			}
			else
			{
				bathSetting = Convert.ToInt32((((m_Bki * m_BathIntergral) / 10.0f) + (m_Bkd * bathError)) / 10.0f + m_TempDiff + m_TargetTemp);
			}

			// Capped only from above; there is no lower bound. The result becomes the heater's new
			// target.
			if (bathSetting > m_HeaterMaxTemp)
			{
				bathSetting = Convert.ToInt32(m_HeaterMaxTemp);
			}

			// Send bathSetting to Power Amp
			m_HeaterTargetTemp = Convert.ToInt32(bathSetting);

			return;
		}

		/// <summary>
		/// Make date command
		/// </summary>
		private void MakeDate()
		{
			m_Responce = "Temperature controller\tVersion " + m_CardVersion + "\tDate sept 11\tTime 10:00";
		}

		/// <summary>
		/// Reports the version of the device
		/// </summary>
		private void ReportVersion()
		{
			m_Responce = m_CardVersion;
		}

		/// <summary>
		/// Reports the version of the device with the date the current version was created
		/// </summary>
		private void ReportVersionDate()
		{
			m_Responce = m_CardVersion + "\tsept 11\t10:00";
		}

		/// <summary>
		/// Gives the current heater, bath, and surrounding temperatures of the chamber
		/// </summary>
		private void Temperature()
		{
			// The order is heater target, heater, bath, separated by tabs.
			m_Responce = m_HeaterTargetTemp.ToString(new CultureInfo("en-US")) + "\t" + m_HeaterTemp.ToString(new CultureInfo("en-US")) + "\t" + m_BathTemp.ToString(new CultureInfo("en-US"));
		}

		/// <summary>
		/// Calibrates the scale of the heater device
		/// </summary>
		private void CalibrateScaleA()
		{
			if (Tokens.Argc == 0)
			{
				m_Responce = "5.45";
			}
			else
			{
			    m_Responce = "A";
			}

            // The reply is "A" whatever the argument count.
            m_Responce = "A";
		}

		/// <summary>
		/// Sets the heater's proportional cosntant
		/// </summary>
		private void set_hkp() 
		{
			// Exactly one argument sets the value and answers "A". Zero or two or more arguments
			// report the current value. A non-integer argument throws FormatException, which Demo
			// turns into an "E" reply.
			if (Tokens.Argc == 1)
            {
				m_Hkp = Convert.ToInt32(Args[0], new CultureInfo("en-US"));
				m_Responce = "A";
			}
			else
            {
                m_Responce = m_Hkp.ToString(new CultureInfo("en-US"));
            }
        }

		/// <summary>
		/// Sets the heater's integral constant
		/// </summary>
		private void set_hki()
		{
			if (Tokens.Argc == 1)
			{
				m_Hki = Convert.ToInt32(Args[0], new CultureInfo("en-US"));
				m_Responce = "A";
			}
			else
			{
                m_Responce = m_Hki.ToString(new CultureInfo("en-US"));
			}
        }

		/// <summary>
		/// Sets the heater's differential constant
		/// </summary>
		private void set_hkd()
		{
			if (Tokens.Argc == 1)
			{
				m_Hkd = Convert.ToInt32(Args[0], new CultureInfo("en-US"));
				m_Responce = "A";
			}
			else
			{
                m_Responce = m_Hkd.ToString(new CultureInfo("en-US"));
			}
        }

		/// <summary>
		/// Sets the bath's proportional constant
		/// </summary>
		private void set_bkp()
		{
			if (Tokens.Argc == 1)
			{
				m_Bkp = Convert.ToInt32(Args[0], new CultureInfo("en-US"));
				m_Responce = "A";
			}
			else
			{
                m_Responce = m_Bkp.ToString(new CultureInfo("en-US"));
            }
        }

		/// <summary>
		/// Sets the bath's integral constant
		/// </summary>
		private void set_bki()
		{
			if (Tokens.Argc == 1)
			{
				m_Bki = Convert.ToInt32(Args[0], new CultureInfo("en-US"));
				m_Responce = "A";
			}
			else
			{
                m_Responce = m_Bki.ToString(new CultureInfo("en-US"));
            }
        }

		/// <summary>
		/// Sets the bath's differential constant
		/// </summary>
		private void set_bkd()
		{
			if (Tokens.Argc == 1)
			{
				m_Bkd = Convert.ToInt32(Args[0], new CultureInfo("en-US"));
				m_Responce = "A";
			}
			else
			{
                m_Responce = m_Bkd.ToString(new CultureInfo("en-US"));
			}
        }

		/// <summary>
		/// Sets the maximum thermal loss of the device
		/// </summary>
		private void setMaxTempLoss()
		{
			if (Tokens.Argc == 1)
			{
				m_MaxThermalLoss = Convert.ToInt32(Args[0], new CultureInfo("en-US"));
				m_Responce = "A";
			}
			else
			{
                m_Responce = m_MaxThermalLoss.ToString(new CultureInfo("en-US"));
			}
        }

		/// <summary>
		/// Sets the delay of the tube
		/// </summary>
		private void setTubeDelay()
		{
			if (Tokens.Argc == 1)
			{
				m_TubeDelay = Convert.ToInt32(Args[0], new CultureInfo("en-US"));
				m_Responce = "A";
			}
			else
			{
                m_Responce = m_TubeDelay.ToString(new CultureInfo("en-US"));
            }
        }

		/// <summary>
		/// Sets the heater enabled or disabled
		/// </summary>
		private void setEnabled()
		{
			if (Tokens.Argc == 1)
			{
				// Any nonzero integer enables the heater, and the raw integer is what gets
				// reported back.
				m_Enabled1 = Convert.ToInt32(Args[0], new CultureInfo("en-US"));
				
                if (m_Enabled1 == 0)
				{
					m_Enabled = false;
                }
				else
				{
                    m_Enabled = true;
                }

				m_Responce = "A";
			}
			else
			{
                m_Responce = m_Enabled1.ToString(new CultureInfo("en-US"));
			}
        }

		/// <summary>
		/// Saves the device's constants
		/// </summary>
		private void Save()
		{
			m_Responce = "A";
		}

		/// <summary>
		/// Sets the current target temperature to a given temperature
		/// </summary>
		private void SetTarget()
		{
			if (Tokens.Argc == 1)
			{
				int target = Convert.ToInt32(Args[0], new CultureInfo("en-US"));

                // The target is clamped to 2000..4000. For example, 4500 is stored as 4000.
                if (target < 2000)
                {
					m_TargetTemp = 2000;
                }
                else if (target > 4000)
                {
                    m_TargetTemp = 4000;
                }
				else
				{
                    m_TargetTemp = target;
                }

				m_Responce = "A";
			}
			else
			{
                m_Responce = m_TargetTemp.ToString(new CultureInfo("en-US"));
			}
        }

		/// <summary>
		/// Sets the heater's maximum temperature
		/// </summary>
		private void HeaterMaxTemp()
		{
			if (Tokens.Argc == 1)
			{
				m_HeaterMaxTemp = Convert.ToInt32(Args[0], new CultureInfo("en-US"));
				m_Responce = "A";
			}
			else
            {
                m_Responce = m_HeaterMaxTemp.ToString(new CultureInfo("en-US"));
            }
        }

		/// <summary>
		/// Determines whether the heater's valve is open
		/// </summary>
		private void GetValve()
		{
			if (m_Valve == true)
			{
				m_Responce = "1";
			}
			else
			{
				m_Responce = "0";
			}
        }

		/// <summary>
		/// Determines the current state of the heater
		/// </summary>
		/// <returns>Integer value of the current state of the heater</returns>
		private int GetState()
		{
			// Bit values: 1 is valve, 2 is enabled, 4 is bath dry. For example, enabled with the
			// valve open gives 3.
			int state;

			if (m_Enabled == true)
            {
				state =  2;
            }
			else
            {
                state = 0;
            }

			if (m_BathDry == true)
            {
				state |= 4;
            }

			if (m_Valve == true)
            {
                state |= 1;
            }

			return state;
		}

		/// <summary>
		/// Queries attached devices
		/// </summary>
		private void question()
		{
			// The order is bath, state, heater, separated by tabs.
			m_Responce = m_BathTemp.ToString(new CultureInfo("en-US")) + "\t" + GetState().ToString() + "\t" + m_HeaterTemp.ToString(new CultureInfo("en-US"));
        }
        
		/// <summary>
		/// Gets the current state of the device
		/// </summary>
		private void ReportState()
		{
			m_Responce = GetState().ToString(new CultureInfo("en-US"));
        }

		/// <summary>
		/// Gets the current heater's attached limits
		/// </summary>
		private void ReportLimits()
		{
			m_Responce = "Heater";
        }

		/// <summary>
		/// Reports the identification of the device
		/// </summary>
		private void ReportID()
		{
			if (Tokens.Argc == 1)
			{
				m_ThisBoardID = Convert.ToInt32(Args[0], new CultureInfo("en-US"));
				m_Responce = "A";
			}
			else
            {
                m_Responce = m_ThisBoardID.ToString(new CultureInfo("en-US"));
			}
        }

		/// <summary>
		/// Sets the resistive mode of the heater
		/// </summary>
		private void SetResistive()
		{
			if (Tokens.Argc == 1)
			{
				m_Resistive = Convert.ToInt32(Args[0], new CultureInfo("en-US"));
				m_Responce = "A";
			}
			else
            {
                m_Responce = m_Resistive.ToString(new CultureInfo("en-US"));
            }
        }

		/// <summary>
		/// Sets the usage type of the device
		/// </summary>
		private void UsageType()
		{
			if (Tokens.Argc == 1)
			{
				m_Type = Convert.ToDouble(Args[0], new CultureInfo("en-US"));
				m_Responce = "A";
			}
			else
            {
                m_Responce = m_Type.ToString(new CultureInfo("en-US"));
            }
        }

		/// <summary>
		/// Tells the device to go into programming mode
		/// </summary>
		private void Prog()
		{
			// Replies with text rather than "A".
			m_Responce = "Programming Mode";
        }

		/// <summary>
		/// Resets the Clock to its default running time
		/// </summary>
		private void Reset()
		{
			m_Responce = "A";
		}

		/// <summary>
		/// Used for restarting the device
		/// </summary>
		private void Restart()
		{
			m_Responce = "A";
		}

		/// <summary>
		/// Configures buttons for Accessible use case
		/// </summary>
		private void ACC_Buttons()
		{
			m_Responce = "A";
		}


		/// <summary>
		/// Gets or sets the description of this device
		/// </summary>
		private void Description()
		{
			// Tokenise has already split on spaces and tabs, so up to six words are rejoined with
			// single spaces. A run of separators may leave leading spaces in the last word. More
			// than six arguments cannot reach here, because Tokenise throws first.
			switch (Tokens.Argc)
			{
				case 0:
					m_Responce = m_Description; 
					return;
				case 1:
					m_Description = Args[0]; 
					break;
				case 2:
					m_Description = Args[0] + " " + Args[1];
					break;
				case 3:
					m_Description = Args[0] + " " + Args[1] + " " + Args[2];
					break;
				case 4:
					m_Description = Args[0] + " " + Args[1] + " " + Args[2] + " " + Args[3];
					break;
				case 5:
					m_Description = Args[0] + " " + Args[1] + " " + Args[2] + " " + Args[3] + " " + Args[4];
					break;
				case 6:
					m_Description = Args[0] + " " + Args[1] + " " + Args[2] + " " + Args[3] + " " + Args[4] + " " + Args[5];
					break;
			}
			
            m_Responce = "A";
        }

		/// <summary>
		/// Sets the baud rate of the device
		/// </summary>
		private void BaudRate()
		{
			if (Tokens.Argc == 1)
			{
				// The value is stored even when it is zero or negative, but the reply is then "E".
				// A missing argument also gives "E". The stored rate does not affect the
				// simulation.
				m_Baud = Convert.ToInt32(Args[0], new CultureInfo("en-US"));

                if (m_Baud > 0)
				{
					m_Responce = "A";
					return;
				}
			}

			m_Responce = "E";
		}
	}
}
