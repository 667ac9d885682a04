/*
 * Lists the file suffixes recognized as key files, returning a new array on each call, and names
 * "key" as the default suffix.
 */
using Galvira.AppBase;

namespace Galvira.FinModel
{
    public static class KeyFiles
    {
        public static string[] KeyFileSuffixes
        { get { return new string[] { "rdh2", "rdh", "key", "siz", "fst", "ses" }; } }

        public static string DefaultKeyFileSuffix
        { get { return "key"; } }
    }
}
