/*
 * Generic callback signatures that take nothing or a single bool, int or string value.
 */
namespace Eldenix
{
    #region Public

    public delegate void SimpleHandler();
    public delegate void SimpleBoolHandler(bool _value);
    public delegate void SimpleIntHandler(int _value);
    public delegate void SimpleStringHandler(string _value);

    #endregion
}
