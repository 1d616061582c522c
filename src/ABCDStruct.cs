/// <summary>
/// Holds four unsigned 32-bit values, A, B, C and D, together.
/// </summary>
internal struct ABCDStruct
{
  public uint A, B, C, D;
}
