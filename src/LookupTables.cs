/*
 * Holds ten static string-to-int dictionaries that no code here initialises, so each stays null
 * until assigned, and a lookup before that throws NullReferenceException.
 */
using System.Collections.Generic;

sealed class LookupTables
{
    internal static Dictionary<string, int> ValueIndexMap;
    internal static Dictionary<string, int> OptionIndexMap;

    internal static Dictionary<string, int> FlagIndexMap;
    internal static Dictionary<string, int> CodeIndexMap;
    internal static Dictionary<string, int> ItemIndexMap;
    internal static Dictionary<string, int> StateIndexMap;
    internal static Dictionary<string, int> LabelIndexMap;

    internal static Dictionary<string, int> KindIndexMap;
    internal static Dictionary<string, int> TagIndexMap;
    internal static Dictionary<string, int> ModeIndexMap;
}
