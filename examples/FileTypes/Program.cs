using System;
using System.Collections.Generic;
using System.Drawing;
using Sharp.Utilities;

namespace Sharp.Examples
{
    /// <summary>
    /// FileTypes.exe extension... [--copy source target excluded]: prints each extension's type
    /// description and the sizes of its small and large icons, then copies source to target
    /// without the excluded path and prints the messages that come back.
    /// </summary>
    public static class FileTypes
    {
        public static int Main(string[] args)
        {
            int copy = Array.IndexOf(args, "--copy");
            int count = copy < 0 ? args.Length : copy;
            for (int i = 0; i < count; i++)
            {
                Size small = FileSystemHelper.GetTypeIcon(args[i], false).Size;
                Size large = FileSystemHelper.GetTypeIcon(args[i], true).Size;
                Console.WriteLine("{0}: {1}, small icon {2}x{3}, large icon {4}x{5}", args[i],
                    FileSystemHelper.GetTypeDescription(args[i]), small.Width, small.Height, large.Width, large.Height);
            }
            if (copy >= 0)
            {
                List<string> messages = FileSystemHelper.CopyDirectory(args[copy + 1], args[copy + 2], new List<string> { args[copy + 3] });
                Console.WriteLine("Copied {0} to {1} without {2}: {3} message(s)", args[copy + 1], args[copy + 2], args[copy + 3], messages.Count);
                foreach (string message in messages)
                {
                    Console.WriteLine(message);
                }
            }
            return 0;
        }
    }
}
