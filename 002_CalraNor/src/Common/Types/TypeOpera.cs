/*
 * Numeric codes for operations that set or get values, names, dialogs.
 */
namespace CalraNor.Common.Types
{
    public enum TypeOpera
    {
        KEY_SET_VALUE = 1,
        KEY_GET_VALUE = 2,
        KEY_GET_NAME = 3,
        KEY_SHOW_DIALOG = 4
    }
}
