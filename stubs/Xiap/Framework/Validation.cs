// Stand-in for the platform's argument checks.
using System;

namespace Xiap.Framework.Validation
{
    public static class ArgumentCheck
    {
        /// <summary>Throws ArgumentNullException when the value is null.</summary>
        public static void ArgumentNullCheck(object value, string argumentName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }
    }
}
