/*
 * Holds fixed guest login credentials as compile-time string constants.
 */
namespace Zalvomex.Common.Infrastructure.Security
{
    public static class SecurityConfig
    {
        public const string GUEST_USERNAME = "layherguest!";
        public const string GUEST_PASSWORD = "<GUEST_PASSWORD>";
    }
}
