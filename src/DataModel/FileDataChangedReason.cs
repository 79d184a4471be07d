/*
 * Kinds of change a file data notification reports: renamed, deleted or added.
 */
namespace Ellemex.Framework.Picker.DataModel
{
    public enum FileDataChangedReason
    {
        Renamed,
        Deleted,
        Added,
    }
}
