/*
 * Builds one readable string from an exception and all its nested causes, as an extension method
 * used for error message boxes.
 */
using System;
using System.Linq;

namespace CoCheckApp
{
    static class ExceptionHandler
    {
        public static string FullMessage(this Exception ex)
        {
            AggregateException ae = ex as AggregateException;

            if (ae != null)
            {
                // Each inner exception of an aggregate is expanded recursively and bracketed; two
                // inner messages A and B give "[ [A] [B] ]".
                return ae.InnerExceptions.Aggregate("[ ", (total, next) => total + "[" + next.FullMessage() + "] ") + "]";
            }
            else
            {
                string result = ex.Message.Replace(", see inner exception.", "").Trim();

                string innerMessage = ex.InnerException?.FullMessage();

                // The inner text is left out when it equals the outer text, so a wrapper that
                // repeats its cause's message does not print it twice.
                if (innerMessage != null && innerMessage != result)
                {
                    result += " [ " + innerMessage + " ]";
                }

                return result;
            }
        }

    }
}
