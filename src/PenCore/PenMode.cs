namespace PenCore
{
    /// <summary>
    /// Where the visible band of a PenWrapper lies against the path.
    /// </summary>
    internal enum PenMode
    {
        直笔触,
        左斜笔触,
        右斜笔触
    }
}
