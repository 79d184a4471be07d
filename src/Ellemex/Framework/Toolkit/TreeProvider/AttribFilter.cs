using System.Collections.Generic;


namespace Ellemex.Framework.Toolkit.TreeProvider
{
	/// <summary>
	/// Allows a node only when it carries none of the excluded attribute bits. Excluding no bits
	/// allows every node.
	/// </summary>
	public class AttribFilter : INodeFilter
	{
		NodeAttributes _AttribsToExclude;

		public AttribFilter( NodeAttributes exclude )
		{
			_AttribsToExclude = exclude;
		}

		public bool Allow( INodeInfo node )
		{
            return ( node.Attrib & _AttribsToExclude ) == 0;
		}

		public INodeFilter Clone()
		{
			return new AttribFilter( _AttribsToExclude );
		}
	}


	public class SpecialPlaceFilter : INodeFilter
	{
		List<SpecialPlace>	_places = new List<SpecialPlace>();

		/// <summary>
		/// The list is stored by reference, so later changes the caller makes to it change what is
		/// filtered. It must not be null when Allow runs.
		/// </summary>
		public SpecialPlaceFilter( List<SpecialPlace> places )
		{
			_places = places;
		}

		public bool Allow( INodeInfo node )
		{
			if( _places.Count == 0 )
				return true;

			SpecialPlace NodePlace = node.SpecialPlace;

			// Rejects a node whose special place is in the list; an empty list allows every node.
			int index = _places.FindIndex( delegate( SpecialPlace CurPlace )
				{
					return CurPlace == NodePlace;
				} );

			return index == -1;
		}

		public INodeFilter Clone()
		{
			List<SpecialPlace> PlacesClone = new List<SpecialPlace>();

			if( _places != null )
				foreach( var place in _places )
					PlacesClone.Add( place );

			return new SpecialPlaceFilter( PlacesClone );
		}
	}


	public class CompositeAttributeFilter : INodeFilter
	{
		private List<INodeFilter> _filters = new List<INodeFilter>();
		
		/// <summary>
		/// Construct a filter aggregator basing on a set of sub-filters
		/// </summary>
		/// <param name="filters"></param>
		public CompositeAttributeFilter( params INodeFilter[] filters )
		{
			// Delegate the filter addition task to operator+
			CompositeAttributeFilter self = this;
			foreach ( var item in filters )
			{
				// The operator adds to this instance and returns it, so reassigning self keeps
				// pointing at this object.
				self += item;
			}
		}

		/// <summary>
		/// from interface INodeFilter
		/// </summary>
		/// <param name="node"> node to exam </param>
		/// <returns> true if all sub-filters allow </returns> 
		public bool Allow( INodeInfo node )
		{
			foreach ( var filter in _filters )
			{
				if ( !filter.Allow( node ) )
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// CompositeAttributeFilter operator +=
		/// </summary>
		/// <param name="aggregator"> aggregator to feed </param>
		/// <param name="filter"> filter to feed </param>
		/// <returns> the fed aggregator </returns>
		public static CompositeAttributeFilter operator +( CompositeAttributeFilter aggregator, INodeFilter filter )
		{
			if ( filter == null )
			{
				// A null sub-filter is refused with a NullReferenceException.
				throw new System.NullReferenceException();
			}

			aggregator._filters.Add( filter );

			return aggregator;
		}

		/// <summary>
		/// from interface INodeFilter
		/// </summary>
		/// <returns> an object instance reference </returns>
		public INodeFilter Clone()
		{
			CompositeAttributeFilter clone = new CompositeAttributeFilter();

			foreach ( var item in _filters )
			{
				// Each sub-filter is cloned too, so the copy shares no filter objects with the
				// original.
				clone += item.Clone();
			}

			return clone;
		}
	}
}
