using System.Collections.Generic;

namespace Jalriren.VO
{
	/// <summary>
	/// チュートリアル。/api/tutorials/{kind}.json の tutorial_masters を順に進む。
	/// </summary>
	public class TutorialVO
	{
		/// <summary>チュートリアルで指し示すキーリングのGameObject名</summary>
		public const string TUTORIAL_KEYRING_NAME = "TutorialKeyRing";

		public List<StepVO> stepVOs;
	}
}
