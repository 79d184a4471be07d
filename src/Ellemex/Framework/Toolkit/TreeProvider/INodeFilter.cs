namespace Ellemex.Framework.Toolkit.TreeProvider
{
	/// <summary>
	/// Decides which nodes the tree lists.
	/// </summary>
	public interface INodeFilter
	{
		bool Allow( INodeInfo node );

		INodeFilter Clone();
	}
}
