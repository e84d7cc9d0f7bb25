/*
 * Shared string constants, so every scene load and comparison uses the same spelling.
 */
namespace Jalriren.Core
{
	/// <summary>
	/// シーン名（SceneLoader.LoadSceneAsync に渡し、currentSceneName と比べる）
	/// </summary>
	public static class SceneName
	{
		public const string CharMap = "CharMap";
		public const string SHOP = "Shop";
		public const string WorldMap = "WorldMap";
	}
}
