namespace Jalriren.Core
{
	/// <summary>
	/// シーン名を nameof で文字列にして使う（nameof(SceneNameConfig.Garden) == "Garden"）
	/// </summary>
	public enum SceneNameConfig
	{
		Garden,
	}
}
