/*
 * Checks that an ObservableCompositeCollection reads as one indexed list: its leading item,
 * followed by the flattened items of every collection in Content, including nested composites. An
 * edit deep inside a nested collection must show in the outer list and raise CollectionChanged
 * there. A collection removed from Content must no longer be followed.
 */
using System.Collections.ObjectModel;
using Ellemex.Framework.Picker.DataLibrary;
using Xunit;

namespace Elterix.Picker.Tests
{
    public class ObservableCompositeCollectionTests
    {
        /// <summary>
        /// A folder's tree as FolderItemViewModel builds it: the folder itself, then the tree of
        /// each expanded subfolder, whose own expanded subfolders are a plain list here.
        /// </summary>
        private static ObservableCompositeCollection<string> Tree(string folder, out ObservableCompositeCollection<string> child, out ObservableCollection<string> grandchildren)
        {
            grandchildren = new ObservableCollection<string> { "child/a", "child/b" };
            // The child's leading item is "child" and its content is the grandchildren, so the
            // tree flattens to root, child, child/a, child/b.
            child = new ObservableCompositeCollection<string>("child", grandchildren);
            var tree = new ObservableCompositeCollection<string>(folder);
            tree.Content.Add(child);
            return tree;
        }

        [Fact]
        public void ListsParentChildAndGrandchildrenInOrder()
        {
            var tree = Tree("root", out _, out _);

            Assert.Equal(new[] { "root", "child", "child/a", "child/b" }, tree);
            Assert.Equal(4, tree.Count);
            // Index 2 reaches into the grandchildren: root is 0, child is 1, child/a is 2.
            Assert.Equal("child/a", tree[2]);
            // Content counts two although only child was added, so the constructor already puts
            // one entry of its own there. Count, by contrast, is the number of flattened items.
            Assert.Equal(2, tree.Content.Count);
        }

        [Fact]
        public void NestedChangesReachTheOuterListAndRaiseCollectionChanged()
        {
            var tree = Tree("root", out _, out var grandchildren);
            int raised = 0;
            tree.CollectionChanged += (sender, e) => raised++;

            grandchildren.Add("child/c");
            Assert.Equal(new[] { "root", "child", "child/a", "child/b", "child/c" }, tree);

            grandchildren.Remove("child/a");
            Assert.Equal(new[] { "root", "child", "child/b", "child/c" }, tree);
            // One add and one remove give exactly two events, one per nested edit, and none are
            // lost on the way up two levels.
            Assert.Equal(2, raised);
        }

        [Fact]
        public void ARemovedCollectionIsNoLongerFollowed()
        {
            var tree = Tree("root", out var child, out var grandchildren);
            tree.Content.Remove(child);
            int raised = 0;
            tree.CollectionChanged += (sender, e) => raised++;

            grandchildren.Add("child/c");
            // Neither the grandchildren nor the detached child's own Content affect the tree any
            // more: it lists only root and raises no event.
            child.Content.Add("other");

            Assert.Equal(new[] { "root" }, tree);
            Assert.Equal(0, raised);
        }
    }
}
