/*
 * Callback that opens the main window and returns it, so the caller can keep using that instance.
 */
using Eldenix.connection.models;
using Eldenix.main;
using Eldenix.payment.models;
using System.Windows;

namespace Eldenix.main
{
    public delegate MainWindow OpenMainWindowHandler();
}
