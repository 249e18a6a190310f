/*
 * A WPF control that shows and edits one channel of a StAmp2Card: trigger source, edge and
 * duration, current or voltage mode, DAC source and DAC value. Connect2Card stores the card and
 * channel, and PopulateFromCard copies the card's state into the combo boxes and text boxes. Each
 * selection handler then writes the new setting straight back to the card. The duration and units
 * text boxes turn green or red on every keystroke, and send only on lost focus or Enter. The
 * handlers use DisplayCard without a null check, so Connect2Card must bind a card before the user
 * edits anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obvavia.LLII_Core;
using System.Windows.Threading;
using TelleBex.UI_Classes;

namespace TelleBex.User_Controls
{
	/// <summary>
	/// Interaction logic for uC_SChannel.xaml
	/// </summary>
	public partial class uC_SChannel : UserControl
	{
		#region Members

		/// <summary>
		/// Set only by Connect2Card, and left null until then; every card call passes Channel to
		/// address the channel this control shows.
		/// </summary>
		private StAmp2Card DisplayCard;
		private ushort Channel;
		private DispatcherTimer Timer = new DispatcherTimer();

		#endregion

		#region Constructors

		public uC_SChannel()
		{
			InitializeComponent();

			// The timer is stopped after it is set up, so it runs only after StopTick(false).
			Timer.Interval = TimeSpan.FromMilliseconds(5000);
			Timer.Tick += Timer_Tick;
			Timer.Stop();
		}

		#endregion

		#region Public and Private Methods

		/// <summary>
		/// A card that is not a StAmp2Card is ignored, and any card and channel already bound stay
		/// in place.
		/// </summary>
		public void Connect2Card(Card TheCard, ushort Ch)
		{
			if (TheCard is StAmp2Card)
			{
				DisplayCard = TheCard as StAmp2Card;
				Channel = Ch;
				grpMain.Header = "Channel " + Channel.ToString();
				PopulateFromCard();
			}
		}

		public void StopTick(bool stop)
		{
			if (stop)
			{
				Timer.Stop();
			}
			else
			{
				Timer.Start();
			}
		}

		/// <summary>
		/// Stopping and starting again restarts the 5-second count; nothing else happens on a tick.
		/// </summary>
		void Timer_Tick(object sender, EventArgs e)
		{
			Timer.Stop();
			Timer.Start();
		}

		/// <summary>
		/// Points the channel at its own internal DAC, so channel 2 gets Internal2; a channel above
		/// 3 matches no case and nothing is sent.
		/// </summary>
		private void SetInternalDAC()
		{
			switch (Channel)
			{
				case 0:
					DisplayCard.SetDACSource(Channel, DAC_Source_t.Internal0);
					break;
				case 1:
					DisplayCard.SetDACSource(Channel, DAC_Source_t.Internal1);
					break;
				case 2:
					DisplayCard.SetDACSource(Channel, DAC_Source_t.Internal2);
					break;
				case 3:
					DisplayCard.SetDACSource(Channel, DAC_Source_t.Internal3);
					break;
			}
		}

		/// <summary>
		/// Does nothing until a card is bound; a value with no matching case leaves that control as
		/// it was.
		/// </summary>
		public void PopulateFromCard()
		{
			if (DisplayCard != null)
			{
				switch (DisplayCard.GetTriggerSource(Channel))
				{
					case TrigSource_t.TP3:
						cboTrigSource.SelectedIndex = 0;
						break;
					case TrigSource_t.TP4:
						cboTrigSource.SelectedIndex = 1;
						break;
					case TrigSource_t.TP5:
						cboTrigSource.SelectedIndex = 2;
						break;
					case TrigSource_t.LVTTL_023:
						cboTrigSource.SelectedIndex = 3;
						break;
					case TrigSource_t.Auto:
						cboTrigSource.SelectedIndex = 4;
						break;
					case TrigSource_t.Disable:
						cboTrigSource.SelectedIndex = 5;
						break;
				}

				switch (DisplayCard.GetEdge(Channel))
				{
					case Edge_t.PosPos:
						cboTrigEdge.SelectedIndex = 0;
						break;
					case Edge_t.PosNeg:
						cboTrigEdge.SelectedIndex = 1;
						break;
					case Edge_t.NegNeg:
						cboTrigEdge.SelectedIndex = 2;
						break;
					case Edge_t.NegPos:
						cboTrigEdge.SelectedIndex = 3;
						break;
				}


				txtDuration.Text = DisplayCard.GetDuration(Channel).ToString();
				SetNormal(txtDuration);


				if (DisplayCard.GetCurrentNotVoltage(Channel))
				{
					cboMode.SelectedIndex = 0;
					txtUnits.Text = DisplayCard.GetDacValue(Channel).ToString();
					SetNormal(txtUnits);
				}
				else
				{
					cboMode.SelectedIndex = 1;
					// In voltage mode the DAC value is shown multiplied by 20, so a DAC value of
					// 2.5 displays as 50; CheckUnits divides by 20 before sending.
					txtUnits.Text = (DisplayCard.GetDacValue(Channel) * 20).ToString();
					SetNormal(txtUnits);
				}

				switch (DisplayCard.GetDACSource(Channel))
				{
					case DAC_Source_t.Internal0:
					case DAC_Source_t.Internal1:
					case DAC_Source_t.Internal2:
					case DAC_Source_t.Internal3:
						// Any internal source read back is rewritten to this channel's own
						// internal source; for example, channel 1 reading Internal0 is set to
						// Internal1.
						SetInternalDAC();
						// If the index changes, WPF raises SelectionChanged, and
						// cboDAC_SelectionChanged writes this choice back to the card.
						cboDAC.SelectedIndex = 0;
						break;
					case DAC_Source_t.ExternalSMA:
						cboDAC.SelectedIndex = 1;
						break;
					case DAC_Source_t.ExternalLVTTL_1:
						cboDAC.SelectedIndex = 2;
						break;
					case DAC_Source_t.ExternalLVTTL_2:
						cboDAC.SelectedIndex = 3;
						break;
					case DAC_Source_t.ExternalLVTTL_3:
						cboDAC.SelectedIndex = 4;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Index 4 is the Auto entry in the trigger-source mapping.
		/// </summary>
		public bool AutoTrigger()
		{
			if (cboTrigSource.SelectedIndex == 4)
			{
				return true;
			}
			return false;
		}

		private void cboTrigSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Disable is kept for an index outside 0–5, such as -1 when nothing is selected.
			TrigSource_t NewSource = TrigSource_t.Disable;
			switch (cboTrigSource.SelectedIndex)
			{
				case 0:
					NewSource = TrigSource_t.TP3;
					break;
				case 1:
					NewSource = TrigSource_t.TP4;
					break;
				case 2:
					NewSource = TrigSource_t.TP5;
					break;
				case 3:
					NewSource = TrigSource_t.LVTTL_023;
					break;
				case 4:
					NewSource = TrigSource_t.Auto;
					break;
				case 5:
					NewSource = TrigSource_t.Disable;
					break;
			}

			// SetTrigger takes source, edge and duration together, so the current edge and
			// duration are read back to change only the source.
			DisplayCard.SetTrigger(Channel, NewSource, DisplayCard.GetEdge(Channel), DisplayCard.GetDuration(Channel));
		}

		private void cboTrigEdge_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// An index outside 0–3 leaves the enum's default value.
			Edge_t NewEdge = default(Edge_t);
			switch (cboTrigEdge.SelectedIndex)
			{
				case 0:
					NewEdge = Edge_t.PosPos;
					break;
				case 1:
					NewEdge = Edge_t.PosNeg;
					break;
				case 2:
					NewEdge = Edge_t.NegNeg;
					break;
				case 3:
					NewEdge = Edge_t.NegPos;
					break;
			}

			DisplayCard.SetTrigger(Channel, DisplayCard.GetTriggerSource(Channel), NewEdge, DisplayCard.GetDuration(Channel));
		}

		private void TextBoxUInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			ValidationFunctions.CheckIsInt(e);
		}

		private void TextBoxDouble_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			ValidationFunctions.CheckIsNumeric(e);
			// Rejects a second decimal point: when the text already holds one, a typed "." is
			// marked handled and never reaches the box.
			if (ValidationFunctions.NumberOfPeriods((sender as TextBox).Text) != 0 && e.Text == ".")
			{
				e.Handled = true;
			}
		}

		private void txtUnits_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
		}

		/// <summary>
		/// Switching mode rescales the text already shown, so 50 V becomes 2.5 mA and back again.
		/// Text that does not parse stays unchanged, because the catch is empty.
		/// </summary>
		private void cboMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cboMode.SelectedIndex == 0)
			{
				DisplayCard.SetCurrentNotVoltage(Channel, true);
				try
				{
					txtUnits.Text = (Convert.ToDouble(txtUnits.Text) / 20).ToString();
					SetNormal(txtUnits);
				}
				catch
				{
				}
				lblExtDesc.Content = "1Vin = 1mAout";
				lblUints.Content = "mA(±5)";
			}
			else
			{
				DisplayCard.SetCurrentNotVoltage(Channel, false);
				try
				{
					txtUnits.Text = (Convert.ToDouble(txtUnits.Text) * 20).ToString();
					SetNormal(txtUnits);
				}
				catch
				{
				}
				lblExtDesc.Content = "1Vin = 20Vout";
				lblUints.Content = "V(±100)";
			}
		}

		private void cboDAC_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			DAC_Source_t NewDac = DAC_Source_t.Internal0;
			switch (cboDAC.SelectedIndex)
			{
				// Returns early, because the internal source is set by SetInternalDAC and not by
				// the SetDACSource call below.
				case 0:// internal
					SetInternalDAC();
					stkUnits.Visibility = Visibility.Visible;
					lblExtDesc.Visibility = Visibility.Collapsed;
					return;
				case 1:
					NewDac = DAC_Source_t.ExternalSMA;
					break;
				case 2:
					NewDac = DAC_Source_t.ExternalLVTTL_1;
					break;
				case 3:
					NewDac = DAC_Source_t.ExternalLVTTL_2;
					break;
				case 4:
					NewDac = DAC_Source_t.ExternalLVTTL_3;
					break;
			}
			// External sources hide the value entry and show the input-scale label instead.
			stkUnits.Visibility = Visibility.Collapsed;
			lblExtDesc.Visibility = Visibility.Visible;
			DisplayCard.SetDACSource(Channel, NewDac);
		}

		/// <summary>
		/// A null Style reverts the box to its default look; this marks a value that is committed
		/// or freshly loaded.
		/// </summary>
		private void SetNormal(object txtBx)
		{
			(txtBx as TextBox).Style = null;
		}

		private void SetRed(object txtBx)
		{
			(txtBx as TextBox).Style = (this.Resources["TextBoxRedStyle"] as Style);
		}

		private void SetGreen(object txtBx)
		{
			(txtBx as TextBox).Style = (this.Resources["TextBoxGreenStyle"] as Style);
		}

		/// <summary>
		/// With send false this only colours the box; with send true a valid value is also sent,
		/// and the box returns to normal style.
		/// </summary>
		private void CheckDuration(TextBox textBox, bool send)
		{
			try
			{
				ushort Value = Convert.ToUInt16(textBox.Text);
				// The range is 10–10000 inclusive, so "5" turns red. "70000" overflows ushort and
				// "abc" or an empty box throws FormatException; both also turn red.
				if (Value >= 10 && Value <= 10000)
				{
					SetGreen(textBox);
					if (send)
					{
						// Green marks a valid but unsent value, so the style is cleared once the
						// value has been sent.
						SetNormal(textBox);
						DisplayCard.SetTrigger(Channel, DisplayCard.GetTriggerSource(Channel), DisplayCard.GetEdge(Channel), Value);
					}
				}
				else
				{
					SetRed(textBox);
				}
			}
			catch (OverflowException)
			{
				SetRed(textBox);
			}
			catch (FormatException)
			{
				SetRed(textBox);
			}
		}

		private void txtDuration_TextChanged(object sender, TextChangedEventArgs e)
		{
			CheckDuration(sender as TextBox, false);
		}

		private void txtDuration_LostFocus(object sender, RoutedEventArgs e)
		{
			CheckDuration(sender as TextBox, true);
		}

		private void txtDuration_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				CheckDuration(sender as TextBox, true);
			}
		}

		/// <summary>
		/// Current mode accepts ±5 and sends the value as is. Voltage mode accepts ±100 and sends a
		/// twentieth of it, so 60 sends 3.
		/// </summary>
		private void CheckUnits(TextBox textBox, bool send)
		{
			try
			{
				double Value = Convert.ToDouble(textBox.Text);
				if (cboMode.SelectedIndex == 0)
				{
					if (Value >= -5 && Value <= 5)
					{
						SetGreen(textBox);
						if (send)
						{
							SetNormal(textBox);
							DisplayCard.SetDAC(Channel, Value);
						}
					}
					else
					{
						SetRed(textBox);
					}
				}
				else
				{
					if (Value >= -100 && Value <= 100)
					{
						SetGreen(textBox);
						if (send)
						{
							SetNormal(textBox);
							DisplayCard.SetDAC(Channel, Value / 20);
						}
					}
					else
					{
						SetRed(textBox);
					}
				}
			}
			catch (OverflowException)
			{
				SetRed(textBox);
			}
			catch
			{
				SetRed(textBox);
			}
		}

		private void txtUnits_TextChanged(object sender, TextChangedEventArgs e)
		{
			CheckUnits(sender as TextBox, false);
		}

		private void txtUnits_LostFocus(object sender, RoutedEventArgs e)
		{
			CheckUnits(sender as TextBox, true);
		}

		private void txtUnits_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				CheckUnits(sender as TextBox, true);
			}
		}

		#endregion

	}
}
