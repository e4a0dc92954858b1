using System;

namespace ValviTor
{
    static class Tools
    {
        /// <summary>
        /// The innermost exception's message, which says what went wrong rather than where.
        /// </summary>
        public static string getLastInnerExceptionMessage(Exception ex)
        {
            while (ex.InnerException != null)
                ex = ex.InnerException;
            return ex.Message;
        }
    }
}
