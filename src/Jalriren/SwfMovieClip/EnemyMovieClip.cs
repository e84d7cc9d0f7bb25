namespace Jalriren.SwfMovieClip
{
	/// <summary>
	/// Clip player of an enemy chip (enemy_chip_path / boss_chip_path).
	/// </summary>
	public class EnemyMovieClip : UnitMovieClip
	{
	}
}
