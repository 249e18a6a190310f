using System.Linq;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

namespace TelleBex.Backend
{
    /// <summary>
    /// The program's state beside the cards: the user's settings, and whether a condenser or filter cube card
    /// gets a tab of its own.
    /// </summary>
    public static class LL2Control
    {
        private static LL2Settings m_Settings;

        /// <summary>
        /// The user's settings, read from <see cref="LL2Settings.FilePath"/> on first use (the program's start).
        /// </summary>
        public static LL2Settings Settings
        {
            get
            {
                if (m_Settings == null)
                {
                    m_Settings = LL2Settings.Load(LL2Settings.FilePath);
                }
                return m_Settings;
            }
        }

        /// <summary>
        /// A condenser card is shown on its own (<see cref="Core.CondenserOnly"/>) when no stage is there to carry it.
        /// </summary>
        public static void CheckCondenserOnly()
        {
            Core.CondenserOnly = Core.Cards.Any(c => c.Type == (ushort)SubType_t.Condenser) &&
                                 !Core.Cards.Any(c => ((SubType_t)c.Type).IsStage());
        }

        /// <summary>
        /// A filter cube card is shown on its own (<see cref="Core.SauronTurretOnly"/>) when no PatchScope is there to carry it.
        /// </summary>
        public static void CheckSauronTurretOnly()
        {
            Core.SauronTurretOnly = Core.Cards.Any(c => c.Type == (ushort)SubType_t.SauronTurret) &&
                                    !Core.Cards.Any(c => c.Type == (ushort)SubType_t.Sauron);
        }

        /// <summary>
        /// The program closes: the settings, with the windows as they are, are saved.
        /// </summary>
        public static void Close()
        {
            Settings.Save();
        }
    }
}
