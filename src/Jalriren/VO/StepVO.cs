namespace Jalriren.VO
{
	/// <summary>
	/// チュートリアルの1ステップ。ストーリーがあれば再生する。
	/// </summary>
	public class StepVO
	{
		public StoryVO storyVO;
	}
}
