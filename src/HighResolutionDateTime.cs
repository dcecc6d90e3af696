using System;

namespace WonderWord
{
    /// <summary>
    /// The clock that WonderWord times its sections with.
    /// </summary>
    static class HighResolutionDateTime
    {
        /// <summary>
        /// The current UTC time. On .NET on Linux, DateTime.UtcNow already has the finest
        /// resolution the platform gives.
        /// </summary>
        public static DateTime UtcNow
        {
            get { return DateTime.UtcNow; }
        }
    }
}
