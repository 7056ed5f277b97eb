namespace Elmerex.FlashProgrammer.Type
{
    /// <summary>
    /// An address range from Start to End, both included.
    /// </summary>
    public readonly struct AddressRange
    {
        public AddressRange(uint start, uint end)
        {
            Start = start;
            End = end;
        }

        public uint Start { get; }
        public uint End { get; }
    }
}
