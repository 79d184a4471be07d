using System;
using System.Drawing;


namespace Ellemex.Framework.Toolkit.TreeProvider
{
	/// <summary>
	/// What a filter knows of a node.
	/// </summary>
	public interface INodeInfo
	{
		string Name { get; }

		Uri Uri { get; }

		SpecialPlace SpecialPlace { get; }

		NodeAttributes Attrib { get; }

		Icon Icon { get; }
	}
}
