/*
 * Throws ArgumentNullException carrying the argument's name when a required argument is null;
 * otherwise it returns with no effect.
 */
namespace IXVEVO.JamServices.Libraries.Wpp
{
    using System;

    /// <summary>
    /// Various validation helper
    /// </summary>
    internal class Guard
    {
        public static void ArgumentNotNull(object argumentValue, string argumentName)
        {
            if (argumentValue == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }
    }
}
