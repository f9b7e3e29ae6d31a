using System;

namespace PosPrinterSO.Utility
{
    public static class Utility
    {
        // Picks the Wow6432Node registry paths on a 64-bit operating system.
        public static bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
