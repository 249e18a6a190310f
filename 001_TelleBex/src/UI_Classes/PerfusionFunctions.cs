/*
 * Turns menu commands for one PerfusionCard into dialogs, windows and writes to the card's
 * properties. PumpSpeed asks for a flow through NumberDialog and writes it only when confirmed.
 * Pipe and Banks pass menu choices straight to the card. Protocol and StoredSpeeds each keep one
 * window per instance, reuse it, and connect it to the card before showing it.
 */
using Obvavia.LLII_Core;

using System;
using System.Windows;

using TelleBex.Windows;


namespace TelleBex.UI_Classes
{
    /// <summary>
    /// The menu actions of a perfusion card.
    /// </summary>
    public class PerfusionFunctions : MenuFunctions
    {
        /// <summary>
        /// The constructor sets this once and rejects null.
        /// </summary>
        PerfusionCard DisplayCard;
        WinProtocol winProtocol;
        WinPerfusionSpeeds winSpeeds;

        public PerfusionFunctions(PerfusionCard TheCard)
        {
            if (TheCard == null)
            {
                throw new ArgumentNullException("PerfusionCard cannot be null");
            }
            DisplayCard = TheCard;
        }

        public PerfusionCard Card()
        {
            return DisplayCard;
        }

        public override Card GetCard()
        {
            return DisplayCard;
        }

        public void PumpSpeed()
        {
            double? speed = NumberDialog(Application.Current.Resources["UC_PDRO_SetPumpTitle"].ToString(),
                                         Application.Current.Resources["UC_PDRO_SetPumpMessage"].ToString(),
                                         Math.Max(DisplayCard.MlMin, 0));
            if (speed.HasValue)
            {
                DisplayCard.MlMin = speed.Value;
            }
        }

        public void Protocol()
        {
            // Unlike the other windows, this one is tested with IsLoaded: a new window is made
            // whenever the current one is not loaded.
            if (winProtocol == null || !winProtocol.IsLoaded)
            {
                winProtocol = new WinProtocol();
            }
            winProtocol.Connect2Card(DisplayCard);
            winProtocol.Show();
            winProtocol.Activate();
        }

        /// <summary>
        /// The pipe fitted to the pump, 1 to 5.
        /// </summary>
        public void Pipe(int pipe)
        {
            // Narrowed to byte with no range check here, so the caller must pass one of the pipes.
            DisplayCard.Pipe = (byte)pipe;
        }

        /// <summary>
        /// Into how many banks the valves are split: 1, 2 or 4.
        /// </summary>
        public void Banks(int banks)
        {
            // Narrowed to ushort with no check here, so the caller must pass an allowed bank
            // count.
            DisplayCard.Banks = (ushort)banks;
        }

        public void StoredSpeeds()
        {
            // Reused while open and replaced once WindowClosed reports it closed.
            if (winSpeeds == null || winSpeeds.WindowClosed())
            {
                winSpeeds = new WinPerfusionSpeeds();
            }
            winSpeeds.Connect2Card(DisplayCard);
            winSpeeds.Show();
            winSpeeds.Activate();
        }

        public void Rename()
        {
            RenameCard(DisplayCard);
        }
    }
}
