/*
 * Captures the process working directory once, when the class is first used.
 */
using System;

namespace communicator
{
    class ApplicationPath
    {
        public static string directory;

        static ApplicationPath()
        {
            directory = Environment.CurrentDirectory;
        }
    }
}
