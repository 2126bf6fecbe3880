/*
 * Classifies an API log entry as a request, a response or an error.
 */
namespace Eldenix.log.models
{
    public enum ApiLogItemTypes
    {
        REQUEST, RESPONSE, ERROR
    }
}
