/*
 * States a folder item reports, from open through populating and ready to aborted or invalid.
 */
namespace Ellemex.Framework.Picker.DataModel
{
    public enum FolderItemState
    {
        Open,
        Populating,
        Ready,
        Aborted,
        Invalid,
    }
}
