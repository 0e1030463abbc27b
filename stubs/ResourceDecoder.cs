// Stand-in for the string decoder of the program's hidden strings: it decodes nothing and gives
// back the id as text, so distinct ids stay distinct.
namespace belreren
{
    public static class ResourceDecoder
    {
        public static string DecodeString(int id) => id.ToString();
    }
}
