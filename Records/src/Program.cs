/*
 * Checks two file paths given on the command line and passes them to FileComparer, printing start,
 * usage, error and completion messages fetched from StringTable.
 */
using System;
using System.IO.Compression;
using App.Strings;

namespace Records
{
    internal class Program
    {
        internal static void Run(string[] args)
        {
            Console.WriteLine(StringTable.LookupStartMessage());

            // Only the first two arguments are used, and any extras are ignored.
            if (args.Length < 2)
            {
                Console.WriteLine(StringTable.LookupUsageLine());
                Console.WriteLine(StringTable.LookupUsageExample());
                return;
            }

            string firstPath = args[0];
            string secondPath = args[1];

            // The paths are checked one at a time, so the message names whichever file is missing
            // first.
            if (!System.IO.File.Exists(firstPath))
            {
                Console.WriteLine(StringTable.LookupFileNotFound() + firstPath);
                return;
            }

            if (!System.IO.File.Exists(secondPath))
            {
                Console.WriteLine(StringTable.LookupFileNotFound() + secondPath);
                return;
            }

            FileComparer comparer = new FileComparer();
            comparer.Compare(firstPath, secondPath);

            Console.WriteLine(StringTable.LookupDoneMessage());
            Console.ReadKey();
        }
    }
}
