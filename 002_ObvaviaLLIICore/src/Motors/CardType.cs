namespace Obvavia.LLII_Core.Motors
{
    /// <summary>
    /// Motion card types compared with <see cref="Card.Type"/>.
    /// </summary>
    public static class CardType
    {
        // No number in SubType_t: it follows CardType_t's.
        public const ushort IVM18 = 128;
    }
}
