/*
 * Contract for sources of a parameterless StopEvent notification.
 */
namespace Ellemex.Framework.Picker.DataModel
{
    public delegate void StopEventHandler();

    public interface IPickerStopper
    {
        event StopEventHandler StopEvent;
    }
}
