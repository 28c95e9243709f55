/// <summary>
/// The standard CRC-32 lookup table (reflected polynomial 0xEDB88320). BinTreeMatchFinder mixes
/// it into its 2-, 3- and 4-byte hashes.
/// </summary>
internal static class CrcTables
{
    internal static readonly uint[] Table = CreateTable();

    private static uint[] CreateTable()
    {
        uint[] table = new uint[256];
        for (uint i = 0; i < 256; i++)
        {
            uint value = i;
            for (int bit = 0; bit < 8; bit++)
            {
                value = ((value & 1u) != 0) ? ((value >> 1) ^ 0xEDB88320u) : (value >> 1);
            }
            table[i] = value;
        }
        return table;
    }
}
