/*
 * Lists the unit sort kinds; each value is its position, from Level as 0 to CivLevel as 12.
 */
namespace Scenes.Shared
{
	/// <summary>
	/// 式姫の並び順の種類（SortStatus.unit_sort_type の値）。UnitFaceIcon はこの種類の値を表示する。
	/// </summary>
	public enum SortType
	{
		Level,
		Power,
		Shikihime,
		Rank,
		Hp,
		Mp,
		Attack,
		MAttack,
		Defense,
		MDefense,
		Mind,
		Agility,
		CivLevel
	}
}
