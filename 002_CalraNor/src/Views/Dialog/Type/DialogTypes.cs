/*
 * Dialog button layouts: OK with cancel is zero, retry with exit one.
 */
namespace CalraNor.Views.Dialog.Type
{
    public enum DialogTypes
    {
        OK_CACEL = 0,
        RETRY_EXIT
    }
}
