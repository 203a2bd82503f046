// Stand-in for the platform's argument checks.
using System;

namespace Xiap.Framework.Validation
{
    public static class ArgumentCheck
    {
        /// <summary>Throws ArgumentNullException when the argument is null.</summary>
        public static void ArgumentNullCheck(object argument, string name)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
