/*
 * Writes tagged debug lines, such as "Net: ok", to the Debug output.
 */
using System.Diagnostics;

namespace ZalteLin.Common
{
    public static class Logger
    {
        public static void D(string tag, string msg)
        {
            Debug.WriteLine($"{tag}: {msg}");
        }
    }
}
