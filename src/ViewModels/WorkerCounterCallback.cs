/*
 * Callback taking one integer increment, for adjusting a worker counter.
 */
namespace Ellemex.Framework.Picker.ViewModels
{
    public delegate void WorkerCounterCallback(int Increment);
}
