/*
 * Reads and writes a motion card's per-button remap settings, button timing, velocity-button
 * speeds, TTL output times, stored points and turret settings, each by sending a text command over
 * m_Connection. Each setter writes the local cache field first and then sends the new value. Each
 * Update method queries the device and stores the reply in the cache. A TimeoutException is
 * counted through TimeOutIncrement with the calling method's name, and unparsable or out-of-range
 * numbers through FormatErrorIncrement. Point commands run under _PointSync, which also gates the
 * background refresh in SyncPoints.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Obvavia.LLII_Core.Util;

namespace Obvavia.LLII_Core
{
	public partial class Motion2Card : Card, IComparable, IMotionCard
	{
		/// <summary>
		/// Button indices run from 0 to 6. Every button method throws ArgumentException outside the
		/// try, so an out-of-range index reaches the caller instead of being counted.
		/// </summary>
		private const int MAX_BUTTONS = 7;
		/// <summary>
		/// Velocity-button indices run from 0 to 5, checked the same way as MAX_BUTTONS.
		/// </summary>
		private const int MAX_VEL_BUTTONS = 6;

		/// <summary>
		/// Device channel 1 is stored in _TTL[1]. The cache is assigned before the send, so after a
		/// timeout it still holds the new time. Numbers are formatted with en-US culture so the
		/// command text does not depend on the current culture.
		/// </summary>
		private void SetTTL2OutTime(ushort time)
		{
			try
			{
				this._TTL[1].OutTime = time;
				this.m_Connection.SendLine($"TTLOUTT 1 {time.ToString(new CultureInfo("en-US"))}");
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
		}

		private void UpdateTTL3OutTime()
		{
			try
			{
				// Convert.ToUInt16 throws OverflowException for replies above 65535, and that case
				// is counted as a format error.
				this._TTL[2].OutTime = Convert.ToUInt16(this.m_Connection.SendLineGetUInt32("TTLOUTT 2"));
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
			catch (FormatException e)
			{
				this.FormatErrorIncrement();
			}
			catch (OverflowException e)
			{
				this.FormatErrorIncrement();
			}
		}

		private void SetTTL3OutTime(ushort time)
		{
			try
			{
				this._TTL[2].OutTime = time;
				this.m_Connection.SendLine($"TTLOUTT 2 {time.ToString(new CultureInfo("en-US"))}");
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// A reply of "0" only clears ShortRemap and keeps the old ShortFunction. A reply of "E"
		/// makes SetButtonShortRemap clear the cache and send "SREMAP n 0" back to the device. Any
		/// other reply is taken as the remapped function text.
		/// </summary>
		private void UpdateButtonsShortRemap(byte button)
		{
			if (button >= MAX_BUTTONS)
			{
				throw new ArgumentException($"button index must be less than {MAX_BUTTONS}");
			}
			try
			{
				var response = this.m_Connection.SendLineGetLine($"SREMAP {button}");
				if (response.Equals("0"))
				{
					this._Buttons[button].ShortRemap = false;
				}
				else if (response.Equals("E"))
				{
					this.SetButtonShortRemap(button,false , "");
				}
				else
				{
					this._Buttons[button].ShortRemap = true;
					this._Buttons[button].ShortFunction = response;
				}
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
			catch (FormatException e)
			{
				this.FormatErrorIncrement();
			}
			catch (OverflowException e)
			{
				this.FormatErrorIncrement();
			}
		}

		/// <summary>
		/// A null function becomes an empty string, so the cache never holds null. When remap is
		/// false, the function is still cached, but the device only receives "0".
		/// </summary>
		private void SetButtonShortRemap(byte button, bool remap, string function)
		{
			if (button >= MAX_BUTTONS)
			{
				throw new ArgumentException($"button index must be less than {MAX_BUTTONS}");
			}
			try
			{
				if (function == null)
				{
					function = "";
				}
				this._Buttons[button].ShortRemap = remap;
				this._Buttons[button].ShortFunction = function;
				if (remap)
				{
					this.m_Connection.SendLine($"SREMAP {button} {this._Buttons[button].ShortFunction}");
				}
				else
				{
					this.m_Connection.SendLine($"SREMAP {button} 0");
				}
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Same three-way reply handling as the short remap, using LREMAP and the Long fields.
		/// </summary>
		private void UpdateButtonsLongRemap(byte button)
		{
			if (button >= MAX_BUTTONS)
			{
				throw new ArgumentException($"button index must be less than {MAX_BUTTONS}");
			}
			try
			{
				var response = this.m_Connection.SendLineGetLine($"LREMAP {button}");
				if (response.Equals("0"))
				{
					this._Buttons[button].LongRemap = false;
				}
				else if (response.Equals("E"))
				{
					this.SetButtonLongRemap(button, false, "");
				}
				else
				{
					this._Buttons[button].LongRemap = true;
					this._Buttons[button].LongFunction = response;
				}
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
			catch (FormatException e)
			{
				this.FormatErrorIncrement();
			}
			catch (OverflowException e)
			{
				this.FormatErrorIncrement();
			}
		}

		private void SetButtonLongRemap(byte button, bool remap, string function)
		{
			if (button >= MAX_BUTTONS)
			{
				throw new ArgumentException($"button index must be less than {MAX_BUTTONS}");
			}
			try
			{
				if (function == null)
				{
					function = "";
				}
				this._Buttons[button].LongRemap = remap;
				this._Buttons[button].LongFunction = function;
				if (remap)
				{
					this.m_Connection.SendLine($"LREMAP {button} {this._Buttons[button].LongFunction}");
				}
				else
				{
					this.m_Connection.SendLine($"LREMAP {button} 0");
				}
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
		}

		private void UpdateButtonPressTime(byte button)
		{
			if (button >= MAX_BUTTONS)
			{
				throw new ArgumentException($"button index must be less than {MAX_BUTTONS}");
			}
			try
			{
				// The query carries a "?" argument, unlike the remap queries. A non-numeric reply
				// is counted as a format error and leaves LongPressTime unchanged.
				this._Buttons[button].LongPressTime = this.m_Connection.SendLineGetInt32($"PTIME {button} ?");
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
			catch (FormatException e)
			{
				this.FormatErrorIncrement();
			}
			catch (OverflowException e)
			{
				this.FormatErrorIncrement();
			}
		}

		private void SetButtonPressTime(byte button, int time)
		{
			if (button >= MAX_BUTTONS)
			{
				throw new ArgumentException($"button index must be less than {MAX_BUTTONS}");
			}
			try
			{
				this._Buttons[button].LongPressTime = time;
				this.m_Connection.SendLine($"PTIME {button} {this._Buttons[button].LongPressTime.ToString(new CultureInfo("en-US"))}");
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// There is no "E" case here. Any reply other than "0", including an error text, is stored
		/// as the function.
		/// </summary>
		private void UpdateVelButtonsRemap(byte button)
		{
			if (button >= MAX_VEL_BUTTONS)
			{
				throw new ArgumentException($"button index must be less than {MAX_VEL_BUTTONS}");
			}
			try
			{
				var response = this.m_Connection.SendLineGetLine($"VREMAP {button}");
				if (response.Equals("0"))
				{
					this._VelButtons[button].Remap = false;
				}
				else
				{
					this._VelButtons[button].Remap = true;
					this._VelButtons[button].Function = response;
				}
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
			catch (FormatException e)
			{
				this.FormatErrorIncrement();
			}
			catch (OverflowException e)
			{
				this.FormatErrorIncrement();
			}
		}

		private void SetVelButtonsRemap(byte button, bool remap, string function)
		{
			if (button >= MAX_VEL_BUTTONS)
			{
				throw new ArgumentException($"button index must be less than {MAX_VEL_BUTTONS}");
			}
			try
			{
				if (function == null)
				{
					function = "";
				}
				this._VelButtons[button].Remap = remap;
				this._VelButtons[button].Function = function;
				this.m_Connection.SendLine(remap ? $"VREMAP {button} {this._VelButtons[button].Function}" : $"VREMAP {button} 0");
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
		}

		private void UpdateVelButtonsSlowSpeed(byte button)
		{
			if (button >= MAX_VEL_BUTTONS)
			{
				throw new ArgumentException($"button index must be less than {MAX_VEL_BUTTONS}");
			}
			try
			{
				// The device value is 100 times the cached one. Integer division truncates toward
				// zero, so 250 becomes 2 and -250 becomes -2.
				var response = this.m_Connection.SendLineGetInt32($"VSLOW {button}");
				response /= 100;
				this._VelButtons[button].SlowSpeed = response;
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
			catch (FormatException e)
			{
				this.FormatErrorIncrement();
			}
			catch (OverflowException e)
			{
				this.FormatErrorIncrement();
			}
		}

		private void SetVelButtonsSlowSpeed(byte button, int speed)
		{
			if (button >= MAX_VEL_BUTTONS)
			{
				throw new ArgumentException($"button index must be less than {MAX_VEL_BUTTONS}");
			}
			try
			{
				this._VelButtons[button].SlowSpeed = speed;
				// The reverse scaling: a cached 2 is sent as 200. A device value of 250 therefore
				// comes back as 200 after a read and a write.
				speed *= 100;
				this.m_Connection.SendLine($"VSLOW {button} {speed.ToString(new CultureInfo("en-US"))}");
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
		}

		private void UpdateVelButtonsFastSpeed(byte button)
		{
			if (button >= MAX_VEL_BUTTONS)
			{
				throw new ArgumentException($"button index must be less than {MAX_VEL_BUTTONS}");
			}
			try
			{
				var response = this.m_Connection.SendLineGetInt32($"VFAST {button}");
				response /= 100;
				this._VelButtons[button].FastSpeed = response;
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
			catch (FormatException e)
			{
				this.FormatErrorIncrement();
			}
			catch (OverflowException e)
			{
				this.FormatErrorIncrement();
			}
		}

		private void SetVelButtonsFastSpeed(byte button, int speed)
		{
			if (button >= MAX_VEL_BUTTONS)
			{
				throw new ArgumentException($"button index must be less than {MAX_VEL_BUTTONS}");
			}
			try
			{
				this._VelButtons[button].FastSpeed = speed;
				speed *= 100;
				this.m_Connection.SendLine($"VFAST {button} {speed.ToString(new CultureInfo("en-US"))}");
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Sets all three positive-direction slow speeds to the magnitude and all three negative
		/// ones to its negation. For example, -5 gives XP/YP/ZP = 5 and XM/YM/ZM = -5, whatever the
		/// sign passed in. Math.Abs throws OverflowException for int.MinValue.
		/// </summary>
		public void SetSlowSpeed(int speed)
		{
			var absSpeed = Math.Abs(speed);
			var negSpeed = -absSpeed;

			this.VelButtonXPSlow = absSpeed;
			this.VelButtonYPSlow = absSpeed;
			this.VelButtonZPSlow = absSpeed;
			this.VelButtonXMSlow = negSpeed;
			this.VelButtonYMSlow = negSpeed;
			this.VelButtonZMSlow = negSpeed;
		}

		/// <summary>
		/// Same sign handling as SetSlowSpeed, applied to the fast-speed properties.
		/// </summary>
		public void SetFastSpeed(int speed)
		{
			var absSpeed = Math.Abs(speed);
			var negSpeed = -absSpeed;

			this.VelButtonXPFast = absSpeed;
			this.VelButtonYPFast = absSpeed;
			this.VelButtonZPFast = absSpeed;
			this.VelButtonXMFast = negSpeed;
			this.VelButtonYMFast = negSpeed;
			this.VelButtonZMFast = negSpeed;
		}

		/// <summary>
		/// PNTADD adds the current position on the device. The first token of the whitespace-split
		/// reply is the new point's index. The point is fetched back and checked by UpdateGetPoint.
		/// If _Points already contains an equal point, the new device entry at that index is
		/// deleted again. If the fetch fails, the device entry is kept and nothing is added
		/// locally.
		/// </summary>
		public void AddFollowPoint(string desc)
		{
			var response = this.m_Connection.SendLineGetLine("PNTADD").Split();
			if (response.Count() >= 3)
			{
				// Convert.ToInt32 is not guarded here, so a non-numeric index token throws to the
				// caller.
				var pnt = this.UpdateGetPoint(Convert.ToInt32(response[0]));
				if (pnt != null)
				{
					pnt.Name = $"{desc} Stopped Following";
					pnt.Category = "Follow";
					pnt.Grade = 0;
					if (!this._Points.Contains(pnt))
					{
						this._Points.AddExisting(pnt);
						return;
					}
					this.DeletePoint(Convert.ToInt32(response[0]));
				}
			}
		}

		/// <summary>
		/// The reply must have at least five tokens: index, x, y, z and a hash. The point is
		/// returned only when the device's hash equals M2Point.Hash computed from the parsed values
		/// after SetPositionData. A mismatch or a short reply yields null.
		/// </summary>
		private M2Point UpdateGetPoint(int index)
		{
			var splitMessage = this.m_Connection.SendLineGetLine($"PNTGET {index.ToString(new CultureInfo("en-US"))}").Split();
			if (splitMessage.Count() >= 5)
			{
				var pntIndex = Convert.ToInt32(splitMessage[0]);
				var x = Convert.ToInt32(splitMessage[1]);
				var y = Convert.ToInt32(splitMessage[2]);
				var z = Convert.ToInt32(splitMessage[3]);
				var hash = Convert.ToInt32(splitMessage[4]);
				var pnt = new M2Point(pntIndex, x, y, z);
				pnt.SetPositionData(this._PositionData);
				if (hash == pnt.Hash)
				{
					return pnt;
				}
			}
			return null;
		}

		/// <summary>
		/// Uses the same PNTADD and fetch path as AddFollowPoint but does not add the point to
		/// _Points. The result is null when the reply is short or the hash check fails, and in that
		/// case name, category and grade are not applied.
		/// </summary>
		public M2Point AddCurrent(string name=null, string category=null, int grade=0)
		{
			var response = this.m_Connection.SendLineGetLine("PNTADD").Split();
			if (response.Count() >= 3)
			{
				var pnt = this.UpdateGetPoint(Convert.ToInt32(response[0]));
				if (pnt != null)
				{
					pnt.Name = name;
					pnt.Category = category;
					pnt.Grade = grade;
				}
				return pnt;
			}
			return null;
		}

		/// <summary>
		/// Token 1 of the reply is stored as point.ID, and token 0 is returned as the device index.
		/// A reply with fewer than three tokens returns -1 and leaves ID untouched. The point is
		/// not added to _Points here.
		/// </summary>
		public int AddPoint(M2Point point)
		{
			lock (this._PointSync)
			{
				var response = this.m_Connection.SendLineGetLine($"PNTADD {point.X.ToString(new CultureInfo("en-US"))} {point.Y.ToString(new CultureInfo("en-US"))} {point.Z.ToString(new CultureInfo("en-US"))} ").Split();
				if (response.Count() >= 3)
				{
					point.ID = Convert.ToInt32(response[1]);
					return Convert.ToInt32(response[0]);
				}
				return -1;
			}
		}

		/// <summary>
		/// Only the ID is taken from the reply. The device index stays the one passed in.
		/// </summary>
		public void InsertPoint(int index, M2Point point)
		{
			lock (this._PointSync)
			{
				var response = this.m_Connection.SendLineGetLine($"PNTINSERT {index} {point.X.ToString(new CultureInfo("en-US"))} {point.Y.ToString(new CultureInfo("en-US"))} {point.Z.ToString(new CultureInfo("en-US"))} ").Split();
				if (response.Count() >= 3)
				{
					point.ID = Convert.ToInt32(response[1]);
				}
			}
		}

		/// <summary>
		/// Each point edit below holds _PointSync. A SyncPoints task started meanwhile fails
		/// TryEnter and skips its refresh instead of reading a half-changed list.
		/// </summary>
		public void MovePoint(int oldIndex, int newIndex)
		{
			lock (this._PointSync)
			{
				this.m_Connection.SendLine($"PNTMOVE {oldIndex.ToString(new CultureInfo("en-US"))} {newIndex.ToString(new CultureInfo("en-US"))}");
			}
		}

		public void DeletePoint(int index)
		{
			lock (this._PointSync)
			{
				this.m_Connection.SendLine("PNTDELETE " + index.ToString(new CultureInfo("en-US")));
			}
		}

		/// <summary>
		/// Addresses the point by its position in the list, whereas EditPointID addresses it by the
		/// ID returned from AddPoint or InsertPoint.
		/// </summary>
		public void EditPoint(int index, int x, int y, int z)
		{
			lock (this._PointSync)
			{
				this.m_Connection.SendLine($"PNTEDIT {index.ToString(new CultureInfo("en-US"))} {x.ToString(new CultureInfo("en-US"))} {y.ToString(new CultureInfo("en-US"))} {z.ToString(new CultureInfo("en-US"))}");
			}
		}

		public void EditPointID(int id, int x, int y, int z)
		{
			lock (this._PointSync)
			{
				this.m_Connection.SendLine($"PNTEDITID {id.ToString(new CultureInfo("en-US"))} {x.ToString(new CultureInfo("en-US"))} {y.ToString(new CultureInfo("en-US"))} {z.ToString(new CultureInfo("en-US"))}");
			}
		}

		public void ClearMPoints()
		{
			lock (this._PointSync)
			{
				this.m_Connection.SendLine("PNTCLEAR");
			}
		}

		/// <summary>
		/// _Moving is set before the send, so it stays true even when the command times out.
		/// </summary>
		public void PointGoto(int index)
		{
			try
			{
				this._Moving = true;
				this.m_Connection.SendLine("PNTGOTO " + index.ToString(new CultureInfo("en-US")));
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Runs only when the local list's TotalHash differs from _PointTotalHash. The work happens
		/// on a task, and TryEnter skips it while another point operation holds the lock. If the
		/// device count is larger, only the missing tail indices are fetched: with 3 local and 5 on
		/// the device, indices 3 and 4 are read. Points that fail the hash check are dropped. If
		/// the device count is zero, the local list is cleared. Any other mismatch leaves the list
		/// as is.
		/// </summary>
		private void SyncPoints()
		{
			if (this._Points.TotalHash != this._PointTotalHash)
			{
				Task.Factory.StartNew(() =>
				{
					if (System.Threading.Monitor.TryEnter(this._PointSync))
					{
						try
						{
							if (this._PointCount > this._Points.Count())
							{
								for (int i = this._Points.Count(); i < this._PointCount; ++i)
								{
									var pnt = this.UpdateGetPoint(i);
									if (pnt != null)
									{
										this._Points.AddExisting(pnt);
									}
								}
							}
							else if (this._PointCount == 0 && this._Points.Count() != 0)
							{
								this._Points.SyncClear();
							}
						}
						finally
						{
							System.Threading.Monitor.Exit(this._PointSync);
						}
					}
				});
			}
		}

		private void UpdateSauron1Desc()
		{
			this.Update(ref this._Sauron1Desc, "SAURON1DESC");
		}

		/// <summary>
		/// Characters outside U+0000–U+007F are removed first. The text is accepted only if it is
		/// at most 24 characters long and splits on whitespace into at most 6 pieces; otherwise the
		/// call does nothing. Split() yields empty pieces for repeated spaces, so "a  b" counts as
		/// 3. A null desc makes Regex.Replace throw ArgumentNullException, which is not caught.
		/// </summary>
		private void SetSauron1Desc(string desc)
		{
			try
			{
				desc = Regex.Replace(desc, @"[^\u0000-\u007F]", "");
				if (desc.Split().Count() <= 6 && desc.Count() <= 24)
				{
					this._Sauron1Desc = desc;
					this.m_Connection.SendLine($"SAURON1DESC {this._Sauron1Desc}");
				}
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
		}

		private void UpdateSauron2Desc()
		{
			this.Update(ref this._Sauron2Desc, "SAURON2DESC");
		}

		/// <summary>
		/// Same filtering and limits as SetSauron1Desc, for the second description.
		/// </summary>
		private void SetSauron2Desc(string desc)
		{
			try
			{
				desc = Regex.Replace(desc, @"[^\u0000-\u007F]", "");
				if (desc.Split().Count() <= 6 && desc.Count() <= 24)
				{
					this._Sauron2Desc = desc;
					this.m_Connection.SendLine($"SAURON2DESC {this._Sauron2Desc}");
				}
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
		}

		private void UpdateSauron3Desc()
		{
			this.Update(ref this._Sauron3Desc, "SAURON3DESC");
		}

		/// <summary>
		/// Same filtering and limits as SetSauron1Desc, for the third description.
		/// </summary>
		private void SetSauron3Desc(string desc)
		{
			try
			{
				desc = Regex.Replace(desc, @"[^\u0000-\u007F]", "");
				if (desc.Split().Count() <= 6 && desc.Count() <= 24)
				{
					this._Sauron3Desc = desc;
					this.m_Connection.SendLine($"SAURON3DESC {this._Sauron3Desc}");
				}
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
		}

		private void UpdateSauronSpeed()
		{
			this.Update(ref this._SauronSpeed, "SAURONSPEED");
		}

		private void SetSauronSpeed(double speed)
		{
			try
			{
				this._SauronSpeed = speed;
				// With en-US formatting the decimal separator is always '.', so 1.5 is sent as
				// "1.5" even under a comma-decimal culture.
				this.m_Connection.SendLine($"SAURONSPEED {speed.ToString(new CultureInfo("en-US"))}");
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
		}

		public void UpdateSauronPositon()
		{
			try
			{
				// When FindSauronTurret leaves _SauronTurretCard null, the position is read from
				// this card's own connection. Otherwise it is copied from the turret card without
				// raising any notifications.
				this.FindSauronTurret();
				if(this._SauronTurretCard == null)
				{
					// A reply that is not a number from 0 to 255, such as "300", throws and is
					// counted as a format error. Notifications are raised only when the value
					// changes.
					var value = Convert.ToByte(this.m_Connection.SendLineGetLineVolitile("SAURONPOS"));
					if (this._SauronPositon != value)
					{
						this._SauronPositon = value;
						this.NotifyPropertyChanged("SauronPositon");
						this.NotifyPropertyChanged("SauronIsPositon1");
						this.NotifyPropertyChanged("SauronIsPositon2");
						this.NotifyPropertyChanged("SauronIsPositon3");
					}
				}
				else
				{
					this._SauronPositon = this._SauronTurretCard.SauronPositon;
				}
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
			catch (FormatException e)
			{
				this.FormatErrorIncrement();
			}
			catch (OverflowException e)
			{
				this.FormatErrorIncrement();
			}
		}

		public void SetSauronPositon(byte sauronPosition)
		{
			try
			{
				// When Type is anything other than 121, the call neither changes the cache nor
				// sends anything.
				if(this.Type == 121)
				{
					this._SauronPositon = sauronPosition;
					this.m_Connection.SendLine($"SAURONPOS {this._SauronPositon.ToString(new CultureInfo("en-US"))}");
				}
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
		}

		public void UpdateSauronState()
		{
			try
			{
				this.FindSauronTurret();
				if (this._SauronTurretCard == null)
				{
					// The reply holds the state followed by the position. All five notifications
					// are raised on every successful read, even when nothing changed. With a
					// turret card present, only the state is copied and the position is left as it
					// was.
					var response = this.m_Connection.SendLineGetLineVolitile("SAURONSTATE").Split();
					if (response.Count() >= 2)
					{
						this._SauronState = Convert.ToByte(response[0]);
						var value = Convert.ToByte(response[1]);
						if (this._SauronPositon != value)
						{
							this._SauronPositon = value;
						}
						this.NotifyPropertyChanged("SauronPositon");
						this.NotifyPropertyChanged("SauronIsPositon1");
						this.NotifyPropertyChanged("SauronIsPositon2");
						this.NotifyPropertyChanged("SauronIsPositon3");
						this.NotifyPropertyChanged("SauronState");
					}
				}
				else
				{
					this._SauronState = this._SauronTurretCard.SauronState;
				}
			}
			catch (TimeoutException e)
			{
				this.TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
			}
			catch (FormatException e)
			{
				this.FormatErrorIncrement();
			}
			catch (OverflowException e)
			{
				this.FormatErrorIncrement();
			}
		}

		public override void Baud9k6()
		{
		}

		private struct AxisSettings
		{
			public ushort UStepRes;
			public ushort RunCurrent;
			public ushort StandbyCurrent;
			public ushort ReduceTime;
			public ushort Scale;
			public bool Resistive;
		}

		/// <summary>
		/// Cached remap state for one button. The methods here index _Buttons from 0 to MAX_BUTTONS
		/// - 1.
		/// </summary>
		public struct Button
		{
			public bool ShortRemap;
			public bool LongRemap;
			public string ShortFunction;
			public string LongFunction;
			public int LongPressTime;
		}

		/// <summary>
		/// The upper-case names are aliases with the same values, so RISING equals Rising (0) and
		/// FALLING equals Falling (1).
		/// </summary>
		public enum EdgeMode : byte
		{
			Rising,
			Falling,
			Both,
			RISING = Rising,
			FALLING = Falling,
		}

		/// <summary>
		/// Per-channel TTL settings. This file only touches OutTime of _TTL[1] and _TTL[2].
		/// </summary>
		public struct TTL
		{
			public bool On;
			public bool Input;
			public EdgeMode InEdge;
			public string InFunction;
			public EdgeMode OutEdge;
			public ushort OutFunction;
			public ushort OutTime;
			public Axis Axis;
			public uint Distance;
		}

		/// <summary>
		/// SlowSpeed and FastSpeed hold the device values divided by 100, as described in the
		/// velocity-button getters and setters.
		/// </summary>
		private struct VelButton
		{
			public bool Remap;
			public int SlowSpeed;
			public int FastSpeed;
			public string Function;
		}

		/// <summary>
		/// The scale factor is 100, so a raw 12345 becomes 123.45. MicronsToRaw multiplies back by
		/// the same factor.
		/// </summary>
		private double RawToMicrons(double value)
		{
			return value / 100.0;
		}

		private double MicronsToRaw(double value)
		{
			return value * 100.0;
		}

		/// <summary>
		/// Applies the scalar conversion to X, Y and Z and returns a new Position.
		/// </summary>
		private Position RawToMicrons(Position value)
		{
			return new Position { X = this.RawToMicrons(value.X), Y = this.RawToMicrons(value.Y), Z = this.RawToMicrons(value.Z) };
		}

		private Position MicronsToRaw(Position value)
		{
			return new Position { X = this.MicronsToRaw(value.X), Y = this.MicronsToRaw(value.Y), Z = this.MicronsToRaw(value.Z) };
		}

		/// <summary>
		/// Resets each distinct PPLUID at most once per call. Cards that are not Motion2Card,
		/// including null entries, are skipped because the `as` cast yields null. Every Motion2Card
		/// has its flag cleared, even when its UID was already reset by an earlier card: if cards A
		/// and B share UID "u" and both need a reset, A triggers PPLReset and B's flag is simply
		/// cleared.
		/// </summary>
		public static void ResetNeededPPL(List<Card> cards)
		{
			var PPLResets = new List<string>();
			foreach (var card in cards)
			{
				var m2 = card as Motion2Card;
				if (m2 != null)
				{
					if (m2.PPLResetNeeded && !PPLResets.Contains(m2.PPLUID))
					{
						PPLResets.Add(m2.PPLUID);
						m2.PPLReset();
					}
					m2.PPLResetNeeded = false;
				}
			}
		}

		/// <summary>
		/// Ignores PPLResetNeeded, resets every distinct PPLUID once, and leaves the flags
		/// unchanged.
		/// </summary>
		public static void ResetAllPPL(List<Card> cards)
		{
			var PPLResets = new List<string>();
			foreach (var card in cards)
			{
				var m2 = card as Motion2Card;
				if (m2 != null && !PPLResets.Contains(m2.PPLUID))
				{
					PPLResets.Add(m2.PPLUID);
					m2.PPLReset();
				}
			}
		}

		public override string ToString()
		{
			return this.PropertyStringOutput();
		}
	}
}
