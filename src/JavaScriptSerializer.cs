/*
 * Declares an empty internal class with no members in this namespace.
 */
namespace Local
{
    class JavaScriptSerializer
    {
    }
}
