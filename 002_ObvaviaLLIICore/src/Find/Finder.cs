/*
 * Finds connected Obvavia cards by probing every FTDI D2XX port and then every .NET serial port in
 * parallel, first at 9600 baud and then at 38400. Search runs the handshake on one connection and
 * fills a FindResult with the type, versions and update flags. FindCards sends cards that need an
 * update to the shared Updater and turns the rest into Card objects through GetCard. The static
 * Total and Progress values let a caller follow the scan. A port that is found on the D2XX pass is
 * added to a shared, locked ignore list, and later searches skip it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obvavia.LLII_Core.Util;
using Obvavia.Update;
using Obvavia.Update.Enums;

namespace Obvavia.LLII_Core.Find {
	public class Finder {
		
		/// <summary>
		/// The backing fields are static and FindCards resets them at the start of each scan. The
		/// parallel loops pass _progress by ref to Interlocked.Increment, which is why they use the
		/// field and not the property.
		/// </summary>
		private static Int32 _total = 0;
		/// <summary>
		/// Total number of ports to be checked
		/// </summary>
		public static Int32 Total {
			get {
				return _total;
			}
			set {
				_total = value;
			}
		}

		
		private static Int32 _progress = 0;
		/// <summary>
		/// Number of ports checked
		/// </summary>
		public static int Progress {
			get {
				return _progress;
			}
			set {
				_progress = value;
			}
		}

		/// <summary>
		/// Takes the D2XX and .NET ports and finds all connected Obvavia cards of a serial baud rate 9600 or 38400
		/// </summary>
		/// <param name="checkUpdates">Should the found cards be checked for updates?</param>
		/// <returns>List of found cards</returns>
		public static Tuple<List<Card>, Updater> FindCards(bool checkUpdates = true) {

			List<string> portIgnore = new List<string>();
			// Each list file is optional. A missing or unreadable file leaves its list empty, so
			// nothing is ignored.
			PopulateListFromFile(AppDomain.CurrentDomain.BaseDirectory + @"\LL2-ignore-ports.txt", portIgnore);

			List<string> typeIgnore = new List<string>();
			PopulateListFromFile(AppDomain.CurrentDomain.BaseDirectory + @"\LL2-ignore-types.txt", typeIgnore);

			List<string> updateIgnore = new List<string>();
			PopulateListFromFile(AppDomain.CurrentDomain.BaseDirectory + @"\LL2-ignore-update.txt", updateIgnore);

			Updater _Updater = new Updater();

			List<Card> found = new List<Card>();

			// Loop bodies run on several threads at once, so results go into a ConcurrentBag. The
			// plain found list is filled later, on one thread, after both loops have finished.
			ConcurrentBag<Tuple<FindResult, IFindConnection>> results = new ConcurrentBag<Tuple<FindResult, IFindConnection>>();

			System.Diagnostics.Trace.WriteLine("Finding Cards\n");
			System.Diagnostics.Trace.WriteLine("<MinVersions>");
			System.Diagnostics.Trace.WriteLine("\t<Motion>" + _Updater.LatestVersion(DeviceType.Motion).ToString() + "</Motion>");
			System.Diagnostics.Trace.WriteLine("\t<Heater>" + _Updater.LatestVersion(DeviceType.Heater).ToString() + "</Heater>");
			System.Diagnostics.Trace.WriteLine("\t<Perfusion>" + _Updater.LatestVersion(DeviceType.Perfusion).ToString() + "</Perfusion>");
			System.Diagnostics.Trace.WriteLine("\t<Motion2>" + _Updater.LatestVersion(DeviceType.Motion2).ToString() + "</Motion2>");
			System.Diagnostics.Trace.WriteLine("\t<Heater2>" + _Updater.LatestVersion(DeviceType.Heater2).ToString() + "</Heater2>");
			System.Diagnostics.Trace.WriteLine("</MinVersions>\n");

			System.Diagnostics.Trace.WriteLine("<SerialPorts>");
			foreach (string s in System.IO.Ports.SerialPort.GetPortNames()) {
				System.Diagnostics.Trace.WriteLine("\t<Port>" + s + "</Port>");
			}
			System.Diagnostics.Trace.WriteLine("</SerialPorts>\n");


			ParallelOptions pOptions = new ParallelOptions();
			pOptions.MaxDegreeOfParallelism = Environment.ProcessorCount;

			System.Diagnostics.Trace.WriteLine("<FTDIPorts>");
			List<D2XXPort> ftlist = D2XXPort.GetAllPorts();
			System.Diagnostics.Trace.WriteLine("</FTDIPorts>\r");

			// Each serial port name counts twice and each D2XX port once. For example, 3 COM ports
			// and 2 FTDI ports give a Total of 8. Progress is raised once per loop iteration and
			// once per Search call.
			Total = (System.Convert.ToInt32(System.IO.Ports.SerialPort.GetPortNames().Count() * 2 + ftlist.Count()));

			Progress = 0;

			// D2XX

			Parallel.ForEach(ftlist, pOptions, (p, loop) => {

				// Iterations run in parallel, so the shared counter must be raised atomically.
				Interlocked.Increment(ref Finder._progress);

				if (string.IsNullOrWhiteSpace(p.PortName)) {
					System.Diagnostics.Trace.WriteLine("Empty Port Name");
					return;
				}
				D2XXFindConnection Port = new D2XXFindConnection(p);
				Port.ChangeBaud(9600);
				FindResult r = Finder.Search(Port, portIgnore, typeIgnore, checkUpdates, _Updater);
				// After a match the port name goes into portIgnore under a lock. IsInIgnoreList
				// takes the same lock, so no concurrent search reads the list while it is being
				// changed. Any later Search of that name returns an empty result.
				if (r.Found) {
					// Add to port ignore. Cannot be found again.
					lock (portIgnore) { portIgnore.Add(Port.Port()); }

					if (checkUpdates) {
						// Defer to updater. DON'T Bumpo. Or Connect.
						if (r.CardUpdate || r.PPLUpdate || r.AccCANUpdate) {
							// updateIgnore is only read inside the loops, so it needs no lock. A
							// port listed in it skips the updater and is used as a working card
							// instead.
							if (!updateIgnore.Contains(Port.Port())) {
								Port.Close();

								if (r.CardUpdate == true) {
									// A card sent to the updater returns without adding a result,
									// so GetCard never builds a Card for it.
									_Updater.AddCard(Port.Port(), Port.Baud(), r.Type, r.CardVersion);
								}
								if (r.PPLUpdate == true && r.PPLVersion >= 10) {
									_Updater.AddCard(Port.Port(), Port.Baud(), DeviceType.PPL, r.PPLVersion);
								}
								if (r.AccCANUpdate == true) {
									_Updater.AddCard(Port.Port(), Port.Baud(), DeviceType.AccCAN, r.AccCanVersion);
								}
								return;
							}
						}
					}
					// Card ready for use so bump the baud.
					UpBaudRate(Port);
					// The search is repeated at the new baud with default arguments. The port is
					// already in portIgnore, and passing that list would make Search return an
					// empty result at once. Because updater is null here, every update flag comes
					// back false.
					r = Search(Port);
					results.Add(new Tuple<FindResult, IFindConnection>(r, Port));
					return;
				} else {
					// Nothing answered at 9600, so the same port is reopened at 38400. A card
					// found at this rate is already fast, so it is not sent BAUD.
					Port.ChangeBaud(38400);
					r = Finder.Search(Port, portIgnore, typeIgnore, checkUpdates, _Updater);
					if (r.Found) {
						// Add to port ignore. Cannot be found again.
						lock (portIgnore) { portIgnore.Add(Port.Port()); }

						if (checkUpdates) {
							// Defer to updater. DON'T Bumpo. Or Connect.
							if (r.CardUpdate || r.PPLUpdate || r.AccCANUpdate) {
								if (!updateIgnore.Contains(Port.Port())) {

									Port.Close();

									if (r.CardUpdate == true) {
										_Updater.AddCard(Port.Port(), Port.Baud(), r.Type, r.CardVersion);
									}
									if (r.PPLUpdate == true) {
										_Updater.AddCard(Port.Port(), Port.Baud(), DeviceType.PPL, r.PPLVersion);
									}
									if (r.AccCANUpdate == true) {
										_Updater.AddCard(Port.Port(), Port.Baud(), DeviceType.AccCAN, r.AccCanVersion);
									}
									return;
								}
							}
						}

						results.Add(new Tuple<FindResult, IFindConnection>(r, Port));
						return;

					} else {
						// No card at either rate, so the port is released.
						Port.Close();
						return;
					}
				}
			});

			// .net. port names

			Parallel.ForEach(SerialPort.GetPortNames(), pOptions, (string portname, ParallelLoopState loop) => {

				Interlocked.Increment(ref Finder._progress);

				SerialFindConnection Port = new SerialFindConnection(portname, 9600);
				// The port is opened here at 9600. The Open call inside Search then returns early
				// because the port is already open.
				Port.Open();
				FindResult r = Finder.Search(Port, portIgnore, typeIgnore, checkUpdates, _Updater);
				if (r.Found) {
					if (checkUpdates) {
						// Defer to updater. 
						if (r.CardUpdate || r.PPLUpdate || r.AccCANUpdate) {
							if (!updateIgnore.Contains(Port.Port())) {
								Port.Close();

								if (r.CardUpdate == true) {
									_Updater.AddCard(Port.Port(), Port.Baud(), r.Type, r.CardVersion);
								}
								if (r.PPLUpdate == true) {
									_Updater.AddCard(Port.Port(), Port.Baud(), DeviceType.PPL, r.PPLVersion);
								}
								if (r.AccCANUpdate == true) {
									_Updater.AddCard(Port.Port(), Port.Baud(), DeviceType.AccCAN, r.AccCanVersion);
								}
								return;
							}
						}
					}

					UpBaudRate(Port);
					r = Search(Port);
					results.Add(new Tuple<FindResult, IFindConnection>(r, Port));
				} else {
					Port.ChangeBaud(38400);
					r = Search(Port, portIgnore, typeIgnore, checkUpdates, _Updater);
					if (r.Found) {
						if (checkUpdates) {
							// Defer to updater. 
							if (r.CardUpdate || r.PPLUpdate || r.AccCANUpdate) {
								if (!updateIgnore.Contains(Port.Port())) {
									Port.Close();

									if (r.CardUpdate == true) {
										_Updater.AddCard(Port.Port(), Port.Baud(), r.Type, r.CardVersion);
									}
									if (r.PPLUpdate == true) {
										_Updater.AddCard(Port.Port(), Port.Baud(), DeviceType.PPL, r.PPLVersion);
									}
									if (r.AccCANUpdate == true) {
										_Updater.AddCard(Port.Port(), Port.Baud(), DeviceType.AccCAN, r.AccCanVersion);
									}
									return;
								}
							}
						}
						results.Add(new Tuple<FindResult, IFindConnection>(r, Port));
					}
				}
				// Closing is harmless for a stored result. SerialFindConnection.ConnectionClose
				// builds its DirectConnection only from the saved port name and baud.
				Port.Close();
			});

			// Collect results
			foreach (Tuple<FindResult, IFindConnection> r in results) {
				// Types that GetCard does not map come back as null and are dropped, so a card can
				// be found but still not be returned.
				Card c = GetCard(r.Item1, r.Item2);
				if (c != null) {
					found.Add(c);
				}
			}

			if (found.Count() == 1 && found.First().Type == 112) {
				Core.Log("Condenser only");
			}

			return new Tuple<List<Card>, Updater>(found, _Updater);
		}

		/// <summary>
		/// Get a card based from the connection passed with
		/// </summary>
		/// <param name="result">Find Result from Find</param>
		/// <param name="connection">Connection on the card</param>
		/// <returns>LL2 Card</returns>
		public static Card GetCard(FindResult result, IFindConnection connection) {
			// ConnectionClose gives the caller a new IConnection for the same port and baud, and
			// the probe connection stops being used.
			switch (result.Type) {
				case DeviceType.Motion:
					return new MotionCard(connection.ConnectionClose());
				case DeviceType.Motion2:
					return new Motion2Card(connection.ConnectionClose(), true);
				case DeviceType.Perfusion:
					return new PerfusionCard(connection.ConnectionClose());
				case DeviceType.Heater:
					return new HeaterCard(connection.ConnectionClose());
				case DeviceType.StAmp2:
					return new StAmp2Card(connection.ConnectionClose());
				case DeviceType.Heater2:
					return new Heater2Card(connection.ConnectionClose(), true);
				default:
					return null;
			}
		}

		/// <summary>
		/// Increases baud rate for connection
		/// </summary>
		/// <param name="connection">Connection the card is on</param>
		public static void UpBaudRate(IFindConnection connection) {
			Trace.WriteLine("Changing port " + connection.Port() + " to 38400");
			// The command must go out at the old rate before the local side switches. The pause
			// gives the card time to change before the port reopens at 38400. The reply to Send is
			// not checked.
			connection.Send("BAUD 38");
			Thread.Sleep(500);
			connection.ChangeBaud(38400);
		}

		/// <summary>
		/// Finds a Obvavia card on the connection passed
		/// </summary>
		/// <param name="connection">Connection on port/baud to find card</param>
		/// <param name="portIgnore">List of ignored ports</param>
		/// <param name="typeIgnore">List of ignored card types</param>
		/// <param name="checkUpdates">Should updates be checked against?</param>
		/// <param name="updater">Ref to connection</param>
		/// <returns>Find result of attempted discovery</returns>
		public static FindResult Search(IFindConnection connection, List<string> portIgnore = null, List<string> typeIgnore = null, bool checkUpdates = true, Updater updater = null) {

			// Every call counts toward Progress, including the repeat searches that FindCards
			// makes after a baud change.
			Interlocked.Increment(ref Finder._progress);

			FindResult result = new FindResult();

			result.LogLine("<Port " + connection.Port() + " " + connection.Baud().ToString() + " " + connection.GetType().Name.ToString() + ">");

			// A new FindResult is returned, so the log line just written is dropped and Found
			// stays false.
			if (connection.IsInIgnoreList(portIgnore)) {
				result.LogLine("Port in ignore list");
				return new FindResult();
			}

			// Setups logging into the find
			connection.SetLog(result.Logger());

			if (connection.Open()) {
				// The reply to W8KE is read but not checked. A card is recognised only when
				// OBVAVIA returns one of the three listed replies exactly.
				if (connection.Send("W8KE")) {
					// If we got an answer and its one of all these. We got a obvavia card!
					if (connection.SendResponseEquals("OBVAVIA", new List<string> { "E,3", "COMMAND NOT FOUND", "Y519" })) {
						Double Type = 0;
						// A TYPE reply that does not parse as a number ends the search with Found
						// false.
						if (connection.SendGetNumber("TYPE", ref Type)) {

							// Are we ignoring type with the type?
							if (typeIgnore != null && typeIgnore.Contains(connection.LastResponce())) {
								result.LogLine("Type in ignore list");
							} else {

								// A second W8KE that gets neither E,1 nor E marks an older card,
								// and OldType rewrites its whole-number type on the card.
								// Otherwise a type of 3 or 4 at 9600 with checkUpdates is reported
								// as a loader that needs a card update.
								if (!connection.SendResponseEquals("W8KE", new List<string> { "E,1", "E" })) {
									if (Finder.OldType(ref Type)) {
										result.Log("Old card number changing to new format...");
										connection.Send("TYPE " + Type.ToString(new System.Globalization.CultureInfo("en-US")));
									}
								} else {
									if (Type == 3 && checkUpdates && connection.Baud() == 9600) {
										result.Type = DeviceType.Motion2;
										result.CardUpdate = true;
										result.PPLUpdate = false;
										result.LogLine("Found M2 Loader");
										result.Found = true;
									}
									if (Type == 4 && checkUpdates && connection.Baud() == 9600) {
										result.Type = DeviceType.Heater2;
										result.CardUpdate = true;
										result.PPLUpdate = false;
										result.LogLine("Found H2 Loader");
										result.Found = true;
									} else {
										// A whole-number type gets 0.01 added and is written back
										// with an en-US format so the decimal point is '.'. For
										// example, 41 is sent as TYPE 41.01.
										if (Type % 1 == 0) {
											result.Log("New card number changing type from whole number...");
											Type += 0.01d;
											connection.Send("TYPE " + Type.ToString(new System.Globalization.CultureInfo("en-US")));
										}
									}
								}

								// Loaders found above skip the version queries.
								if (!result.Found) {

									bool hasAccCANVersion = false;
									Version accCANVersion = null;

									double pplVersion = 0;

									// Get the PPL Version
									string answer = null;
									double floatPTP = 0;
									connection.SendGetString("PPLVER", ref answer);
									if (answer != null) {

										// A tab-separated reply with three or more parts is read
										// as an AccCAN version. For example, "1\t2\t3" becomes
										// Version 1.2.3. Its major and minor parts are then
										// formatted as "1.02" and parsed to 1.02 for the update
										// check.
										string[] parts = answer.Split('\t');
										if (parts.Length >= 3) {
											hasAccCANVersion = true;
											accCANVersion = new Version(answer.Replace('\t', '.'));
											Double.TryParse(string.Format("{0}.{1:00}", accCANVersion.Major, accCANVersion.Minor), System.Globalization.NumberStyles.Float, new System.Globalization.CultureInfo("en-US"), out floatPTP);
										} else {
											// A reply with fewer than three parts is queried again
											// as a plain number and read as the PPL version.
											connection.SendGetNumber("PPLVER", ref pplVersion); // value will be 0 if missing.
										}
									}
									// Get the Card Version
									double CardVersion = 0;
									// The result is marked Found only when VER parses. A card that
									// answers TYPE but not VER is not reported.
									Boolean gotCardVersion = connection.SendGetNumber("VER", ref CardVersion);
									if (gotCardVersion) {
										result.Type = Finder.GetType(Type);
										if (updater != null) {
											result.CardUpdate = updater.NeedsUpdating(result.Type, (float)CardVersion);
											// A PPL version of 0 means none was read, so no PPL
											// update is asked for.
											result.PPLUpdate = (pplVersion != 0 && updater.NeedsUpdating(DeviceType.PPL, (float)pplVersion));
											result.AccCANUpdate = hasAccCANVersion && updater.NeedsUpdating(DeviceType.AccCAN, floatPTP);
										} else {
											result.CardUpdate = false;
											result.PPLUpdate = false;
											result.AccCANUpdate = false;
										}
										result.CardVersion = CardVersion;
										result.AccCAN = hasAccCANVersion;
										result.AccCanVersion = floatPTP;
										result.PPLVersion = pplVersion;

										result.Log("\tFound Card (Card Update:");
										result.Log(result.CardUpdate.ToString());
										result.Log(" PPL Update: ");
										result.Log(result.PPLUpdate.ToString());
										result.Log(" ACC CAN Update: ");
										result.LogLine(result.AccCANUpdate.ToString() + ")");
										result.Found = true;
									}
								}
							}
						}
					}
				}
			}

			result.LogLine("</Port " + connection.Port() + ">");
			// The whole per-port log, including the connection's own send and reply lines captured
			// through SetLog, goes to Trace in one write.
			Trace.WriteLine(result.Log());
			return result;
		}


		/// <summary>
		/// Changes the like 1, 2, 2.03 to the modern v1.01, 1.02, v2.03
		/// </summary>
		/// <param name="t">Variable representing card type and version</param>
		/// <returns>Should the variable be changed</returns>
		private static Boolean OldType(ref Double t) {
			// Maps the old types 1 to 7 onto 1.01 to 1.07. For example, 3 becomes 1.03 and returns
			// true. Any other value is left unchanged and returns false.
			if (t == 1) { t = 1.01; return true; }
			if (t == 2) { t = 1.02; return true; }
			if (t == 3) { t = 1.03; return true; }
			if (t == 4) { t = 1.04; return true; }
			if (t == 5) { t = 1.05; return true; }
			if (t == 6) { t = 1.06; return true; }
			if (t == 7) { t = 1.07; return true; }
			return false;
		}

		/// <summary>
		/// Gets the updater device type based on the type variable
		/// </summary>
		/// <param name="t">Type variable</param>
		/// <returns>Device type of the card</returns>
		private static DeviceType GetType(Double t) {
			// The converted value is cast to an unsigned 16-bit number and then tested against
			// fixed ranges in order. A value that falls in no range gives Unknown.
			UInt16 _type = Convert.ToUInt16(UnitConvert.Card2SystemType(t));

			if ((_type >= 101 && _type <= 114) || _type == 117) {
				return DeviceType.Motion;
			}
			if (_type >= 1000 && _type <= 1400) {
				return DeviceType.Heater;
			}
			if (_type >= 2400 && _type <= 2600) {
				return DeviceType.Perfusion;
			}
			if (_type >= 301 && _type <= 321) {
				return DeviceType.Motion2;
			}
			if (_type >= 401 && _type <= 499) {
				return DeviceType.Heater2;
			}
			if (_type >= 4000 && _type <= 4401) { // StAmp II: TYPE 40 to 44 (UpdateSTM32); the search makes 41 into 41.01
				return DeviceType.StAmp2;
			}
			return DeviceType.Unknown;

		}

		/// <summary>
		/// Copies a ignore list from a file
		/// </summary>
		/// <param name="path">Path to list file</param>
		/// <param name="list">List to copy into </param>
		private static void PopulateListFromFile(string path, List<string> list) {
			// Each line is added as it is, including blank lines. If reading fails partway, the
			// error is only traced, and the lines read before it stay in the list.
			try {
				if (File.Exists(path)) {
					string line;

					using (StreamReader sr = new StreamReader(path)) {
						while ((line = sr.ReadLine()) != null) {
							list.Add(line);
						}
					}
				}
			} catch {
				System.Diagnostics.Trace.WriteLine("Failure reading list file: " + path);
			}
		}
	}
}
