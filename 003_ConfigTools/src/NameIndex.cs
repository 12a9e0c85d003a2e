/*
 * Shares one static string-to-int dictionary, which stays null until some code assigns it.
 */
using System.Collections.Generic;

internal class NameIndex
{
    internal static Dictionary<string, int> Indexes;
}
