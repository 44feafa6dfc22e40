// Stand-in for the program's hidden string table. The real table hides the program's own strings
// behind numbers; this stand-in decodes nothing and hands back the number as text.
using System.Globalization;

internal static class ResourceStrings2
{
    public static string awt(int id) => id.ToString(CultureInfo.InvariantCulture);

    public static string Get(int id) => awt(id);

    public static string GetString(int id) => awt(id);
}
