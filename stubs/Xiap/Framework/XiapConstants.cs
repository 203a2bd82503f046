// Stand-in for the platform's constants and its validation failure.
using System;

namespace Xiap.Framework
{
    public static class XiapConstants
    {
        /// <summary>The earliest date a record can be in force from.</summary>
        public static readonly DateTime StartOfTime = new DateTime(1900, 1, 1);

        /// <summary>The latest date a record can be in force to.</summary>
        public static readonly DateTime EndOfTime = new DateTime(9999, 12, 31);
    }

    /// <summary>A business rule that a record breaks.</summary>
    public class ValidationException : Exception
    {
        public ValidationException(string message)
            : base(message)
        {
        }
    }
}
