namespace Utility
{
    public static class FormatUtility
    {
        /// <summary>
        /// True when the text is one or more digits and nothing else.
        /// </summary>
        public static bool IsNumber(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            foreach (char c in text)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }
    }
}
