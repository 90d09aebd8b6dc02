using Sfs2X;

namespace SimpleChat
{
    /// <summary>
    /// Data shared by the app's pages.
    /// </summary>
    public static class PagesSharedData
    {
        /// <summary>
        /// The SmartFox client of the pages. LoginPage puts a new one here on each connect.
        /// </summary>
        public static SmartFox smartfox;
    }
}
