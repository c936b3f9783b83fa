// Stands in for StandaloneFileBrowser (namespace SFB): the OS file dialog becomes a prompt on
// standard output answered by one path line on standard input.
using System;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>
        /// Prints the title and the filters, then reads one path from standard input. An empty
        /// line or the end of input cancels: the result is then an empty array.
        /// </summary>
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            Console.Out.WriteLine("[file dialog] " + title);
            if (extensions != null)
            {
                foreach (var filter in extensions)
                {
                    Console.Out.WriteLine("[file dialog] " + filter.Name + " (" + string.Join(", ", filter.Extensions.Select(e => "*." + e)) + ")");
                }
            }
            Console.Out.WriteLine("[file dialog] path (empty line cancels):");
            Console.Out.Flush();

            string line = Console.In.ReadLine();
            if (line == null || line.Trim().Length == 0)
            {
                return new string[0];
            }
            return new[] { line.Trim() };
        }
    }
}
