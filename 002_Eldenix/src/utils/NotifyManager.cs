/*
 * Declares the callback raised when the interface language changes, and the three kinds a
 * notification can have: info, warning and error.
 */
using Eldenix.api;
using Eldenix.connection.models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Eldenix.log.models;
using Eldenix.log;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Eldenix.utils
{
    public delegate void LanguageChangedHandler();

    public enum NotifyType
    {
        INFO, WARNING, ERROR
    }
}
