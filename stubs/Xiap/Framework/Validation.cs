// Stand-in for the platform's argument checks.
using System;
using System.Collections;

namespace Xiap.Framework.Validation
{
    public static class ArgumentCheck
    {
        /// <summary>Throws ArgumentNullException when the value is null.</summary>
        public static void ArgumentNullCheck(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>Throws when the value (a string or any collection) is null or empty.</summary>
        public static void ArgumentNullOrEmptyCheck(IEnumerable value, string name)
        {
            ArgumentNullCheck(value, name);
            if (!value.GetEnumerator().MoveNext())
            {
                throw new ArgumentException(string.Format("{0} must not be empty", name), name);
            }
        }
    }
}
