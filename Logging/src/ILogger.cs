/*
 * Declares a contract for types that record an exception.
 */
using System;

namespace Logging
{
    public interface ILogger
    {

        void Log(Exception ex);
    }
}
