/*
 * Holds shared message text for argument-null errors.
 */
namespace Brivono.Utils
{
    public static class Strings
    {
        public const string ARGUMENT_NULL = "Value cannot be null.";
    }
}
