namespace Jalriren.SwfMovieClip
{
	/// <summary>
	/// Clip player of a shikihime chip.
	/// </summary>
	public class ShikihimeMovieClip : UnitMovieClip
	{
	}
}
