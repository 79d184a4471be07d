namespace Ellemex.Framework.Toolkit.TreeProvider
{
	/// <summary>
	/// Known shell places; SpecialPlaceFilter excludes nodes by them.
	/// </summary>
	public enum SpecialPlace
	{
		UnknonwnPlace,
		ApplicationData,
		DeskTop,
		MyComputer,
		MyDocuments,
		MyMusic,
		MyPictures,
		MyVideos,
		NetHood,
		NetworkNeighborhood,
	}
}
