namespace SyviZa.Model
{
    /// <summary>
    /// Error codes of the query console's replies, compared with their ErrorCode.
    /// </summary>
    public static class A4MQueryConsoleCodes
    {
        public const int NoError = 0;
    }

    /// <summary>
    /// Error codes of the update check console's replies, compared with their ErrorCode.
    /// </summary>
    public static class A4MCheckAppUpdateConsoleCodes
    {
        public const int NoError = 0;
    }
}
