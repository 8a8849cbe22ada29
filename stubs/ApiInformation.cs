// Stand-in for the Windows Runtime notification listener, which only Windows has.
namespace Windows.Foundation.Metadata
{
    public static class ApiInformation
    {
        // A type is present when this stand-in assembly holds it.
        public static bool IsTypePresent(string typeName)
        {
            return typeof(ApiInformation).Assembly.GetType(typeName) != null;
        }
    }
}
