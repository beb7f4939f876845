/*
 * Dialog outcomes, numbered upward from zero in the declared order.
 */
namespace CalraNor.Views.Dialog.Type
{
    public enum DialogResult
    {
        OK = 0,
        CACEL,
        RETRY,
        EXIT
    }
}
