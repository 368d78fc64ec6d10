/*
 * Declares an exception type derived from SystemException that carries no message.
 */
using System;

namespace MelreLio.Logging
{
    public class FatalException:SystemException
    {
        public FatalException()
        {
        }
    }
}
