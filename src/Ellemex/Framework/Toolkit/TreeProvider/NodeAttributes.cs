using System;


namespace Ellemex.Framework.Toolkit.TreeProvider
{
	/// <summary>
	/// Attribute bits of a node; AttribFilter excludes nodes by them.
	/// </summary>
	[Flags]
	public enum NodeAttributes
	{
		HasArchiveBit = 0x1,
		HasCompressedBit = 0x2,
		HasEncryptedBit = 0x4,
		IsHidden = 0x8,
		IsReadonly = 0x10,
		IsSystem = 0x20,
		IsDir = 0x40,
		IsRootFolder = 0x80,
		IsShareFolder = 0x100,
		RM_5_25 = 0x200,
	}
}
