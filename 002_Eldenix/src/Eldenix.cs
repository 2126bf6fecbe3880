/*
 * Defines the general-purpose callback signatures used across the client: a handler that takes a
 * flag, an error id, a number, a text, or nothing.
 */
using Eldenix.api;
using Eldenix.connection.models;
using Eldenix.utils;
using Eldenix.payment.models;
using Eldenix.settings.models;
using Eldenix.log.models;
using Eldenix.help.models;
using System.Windows;
using Eldenix.help.utils;

namespace Eldenix
{
    public delegate void BoolHandler(bool _value);

    public delegate void ErrorHandler(int _errorId);

    public delegate void IntHandler(int _value);

    public delegate void StringHandler(string _value);

    public delegate void VoidHandler();
}
