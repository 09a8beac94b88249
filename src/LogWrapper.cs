namespace ItemBlacklist
{
    /// <summary>
    /// IBConfig imports this class statically; it has no members of its own, the log calls go through
    /// Lanrania.log.
    /// </summary>
    internal static class LogWrapper
    {
    }
}
