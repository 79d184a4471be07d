/*
 * Checks the node filters against three fixed stub nodes: an attribute filter refuses any node
 * that has an excluded bit, a special-place filter refuses the places it lists, and a composite
 * allows a node only when every sub-filter does. The later tests require a composite to throw on a
 * null sub-filter. They also require a clone to keep deciding as it did when cloned, whatever
 * later changes are made to the original.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Ellemex.Framework.Toolkit.TreeProvider;
using Xunit;

namespace Elterix.Picker.Tests
{
    public class FilterTests
    {
        /// <summary>
        /// Minimal INodeInfo stub with settable properties, so each node sets only the attribute
        /// bits or special place its test needs.
        /// </summary>
        private class Node : INodeInfo
        {
            public string Name { get; set; }
            public Uri Uri { get; set; }
            public SpecialPlace SpecialPlace { get; set; }
            public NodeAttributes Attrib { get; set; }
            public Icon Icon { get { return null; } }
        }

        /// <summary>
        /// Has IsHidden as well as IsDir, so a filter excluding IsHidden refuses it while PlainDir
        /// still passes.
        /// </summary>
        private static readonly Node HiddenDir = new Node { Attrib = NodeAttributes.IsHidden | NodeAttributes.IsDir };
        private static readonly Node PlainDir = new Node { Attrib = NodeAttributes.IsDir };
        /// <summary>
        /// Only the special place is set, so here the attribute filters are the node's default and
        /// only a special-place filter is meant to refuse it.
        /// </summary>
        private static readonly Node Music = new Node { SpecialPlace = SpecialPlace.MyMusic };

        [Fact]
        public void AttribFilterRefusesNodesWithAnExcludedBit()
        {
            // One overlapping bit is enough to refuse a node: HiddenDir shares IsHidden with the
            // mask, and PlainDir shares neither bit.
            var filter = new AttribFilter(NodeAttributes.IsHidden | NodeAttributes.IsSystem);

            Assert.False(filter.Allow(HiddenDir));
            Assert.True(filter.Allow(PlainDir));
        }

        [Fact]
        public void SpecialPlaceFilterRefusesListedPlacesAndAnEmptyListAllowsAll()
        {
            var filter = new SpecialPlaceFilter(new List<SpecialPlace> { SpecialPlace.MyMusic, SpecialPlace.NetHood });

            Assert.False(filter.Allow(Music));
            Assert.True(filter.Allow(PlainDir));
            // An empty place list refuses nothing.
            Assert.True(new SpecialPlaceFilter(new List<SpecialPlace>()).Allow(Music));
        }

        [Fact]
        public void CompositeFilterNeedsEverySubFilterToAllow()
        {
            var filter = new CompositeAttributeFilter(
                new AttribFilter(NodeAttributes.IsHidden),
                new SpecialPlaceFilter(new List<SpecialPlace> { SpecialPlace.MyMusic }));

            // Either sub-filter alone refuses: HiddenDir fails the attribute filter, and Music
            // fails the place filter.
            Assert.True(filter.Allow(PlainDir));
            Assert.False(filter.Allow(HiddenDir));
            Assert.False(filter.Allow(Music));

            // With no sub-filters the composite allows every node, and so does its clone.
            var empty = new CompositeAttributeFilter();
            Assert.True(empty.Allow(HiddenDir));
            Assert.True(empty.Clone().Allow(HiddenDir));
        }

        [Fact]
        public void CompositeFilterRefusesANullSubFilter()
        {
            // Construction itself must throw, and the test requires NullReferenceException rather
            // than an argument exception.
            Assert.Throws<NullReferenceException>(() => new CompositeAttributeFilter(new AttribFilter(0), null));
        }

        [Fact]
        public void CompositeCloneDecidesTheSameAndSharesNoList()
        {
            var places = new List<SpecialPlace>();
            var original = new CompositeAttributeFilter(new AttribFilter(NodeAttributes.IsHidden), new SpecialPlaceFilter(places));
            var clone = original.Clone();

            Assert.Equal(original.Allow(HiddenDir), clone.Allow(HiddenDir));
            Assert.Equal(original.Allow(Music), clone.Allow(Music));

            // Both changes reach only the original, which now refuses Music. The clone still
            // allows Music and PlainDir, so it neither sees the shared list nor gets the added
            // IsDir exclusion.
            places.Add(SpecialPlace.MyMusic);
            original += new AttribFilter(NodeAttributes.IsDir);

            Assert.False(original.Allow(Music));
            Assert.True(clone.Allow(Music));
            Assert.True(clone.Allow(PlainDir));
        }
    }
}
