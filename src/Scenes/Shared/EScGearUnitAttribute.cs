namespace Scenes.Shared
{
	/// <summary>
	/// 式姫の属性（attribute_kind の値）。無属性は 0。
	/// </summary>
	public enum EScGearUnitAttribute
	{
		Fire = 10,
		Water = 11,
		Wind = 12,
		Light = 20,
		Dark = 21
	}
}
