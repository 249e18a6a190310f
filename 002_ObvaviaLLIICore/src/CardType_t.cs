namespace Obvavia.LLII_Core
{
    /// <summary>
    /// Card types compared with <see cref="Card.Type"/>.
    /// </summary>
    public static class CardType_t
    {
        public const ushort UMS = (ushort)SubType_t.UMS;
        public const ushort CONDENSER = (ushort)SubType_t.CONDENSER;
        public const ushort SLICE_SCOPE_2 = (ushort)SubType_t.SLICE_SCOPE_2;
        public const ushort IBSC = (ushort)SubType_t.IBSC;
        // The types below have no number in SubType_t: they follow its last one.
        public const ushort BRAIN_CONTROL = 123;
        public const ushort IVM_3000_Z = 124;
        public const ushort IVM_3000_ZF = 125;
        public const ushort UMS_2_Z = 126;
        public const ushort SAURON_Z = 127;
    }

    /// <summary>
    /// Single-card motion types compared with <see cref="Card.Type"/>.
    /// </summary>
    public static class CardTypes
    {
        public const ushort StageSingle = (ushort)SubType_t.SLICE_SCOPE;
        public const ushort FocusSingle = (ushort)SubType_t.SLICE_SCOPE_2;
        public const ushort CondensorSingle = (ushort)SubType_t.CONDENSER;
    }

    /// <summary>
    /// Motion controllers by their type number.
    /// </summary>
    public enum ControllerType : ushort
    {
        MMC_130 = 130,
        MMC_132 = 132
    }
}
