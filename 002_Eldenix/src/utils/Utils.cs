/*
 * Parameterless change callbacks and notification levels; an unset level defaults to INFO, value
 * 0.
 */
namespace Eldenix.Utils
{
    public delegate void InternetStateChangedHandler();
    public delegate void LanguageChangedHandler();

    public enum NotifyType
    {
        INFO,
        WARNING,
        ERROR
    }
}
