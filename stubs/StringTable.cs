// Stand-in for the string-hiding layer of the code (StringLookup.StringTable and
// StringLookup.RuntimeBootstrap). It decodes nothing: every hidden string is a placeholder
// made from its index alone, the index's decimal text, the same on every call.
namespace StringLookup
{
    public static class StringTable
    {
        public static string GetString(int index)
        {
            return index.ToString();
        }
    }

    public static class RuntimeBootstrap
    {
        // The layer has nothing to prepare here.
        public static void Initialize()
        {
        }
    }
}
