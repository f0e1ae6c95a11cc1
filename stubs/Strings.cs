// Stand-in for Microsoft.VisualBasic.Strings (Left and Len), which Debian's Mono does not ship.
namespace Microsoft.VisualBasic
{
    public static class Strings
    {
        public static string Left(string str, int length)
        {
            if (str == null) return "";
            return str.Length <= length ? str : str.Substring(0, length);
        }

        public static int Len(string expression)
        {
            return expression == null ? 0 : expression.Length;
        }
    }
}
