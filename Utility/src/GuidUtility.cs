using System;

namespace Utility
{
    public static class GuidUtility
    {
        /// <summary>
        /// A new id as text, 36 characters, the size of the tables' ID columns.
        /// </summary>
        public static string NewGuid()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
