/*
 * Names the kinds a country entry can take: AVAILABLE, AUTO or UNAVAILABLE.
 */

namespace Eldenix.connection.models
{
    public enum CountryTypes
    {
        AVAILABLE,
        AUTO,
        UNAVAILABLE
    }
}
