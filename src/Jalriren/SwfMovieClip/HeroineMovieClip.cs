namespace Jalriren.SwfMovieClip
{
	/// <summary>
	/// Clip player of the heroine's chip; her motions are named per job (see
	/// PlayerBattleUnit.GetMotionName).
	/// </summary>
	public class HeroineMovieClip : UnitMovieClip
	{
	}
}
