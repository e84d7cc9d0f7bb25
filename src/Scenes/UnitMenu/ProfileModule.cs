/*
 * Shows a unit's profile. The description is cut to what the Text component can display, and
 * buttons open a modal details window or load the character map scene for the unit. Initialize
 * must run first, because both buttons read the stored unit.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.SceneController;


namespace Scenes.UnitMenu
{
	
	public class ProfileModule : MonoBehaviour
	{
		private const int DESCRIPTION_LENGTH = 53;

		[SerializeField]
		private Text _description;

		[SerializeField]
		private GameObject _detailsWindowPrefab;

		private UnitVO _unitVO;

		public void Initialize(UnitVO unitVO)
		{
			_unitVO = unitVO;
			_description.text = restrictionDescliption(_unitVO.shikihime_master.full_description);
		}

		private string restrictionDescliption(string description){
			
			TextGenerator textGen = new TextGenerator();
			var rect =  _description.GetComponent<RectTransform>().rect;
			// Lays the text out with the component's own settings and rect size to find how many
			// characters are visible. When some are hidden, the text is cut three short of that
			// count and an ellipsis is added: 120 characters with 80 visible become 77 plus "…".
			textGen.Populate(description, _description.GetGenerationSettings(rect.size));
			int lineContainingI = textGen.characterCountVisible;
			string restrictionDescription = description;
			if(description.Length > lineContainingI){
				restrictionDescription = description.Substring(0, lineContainingI-3);
				restrictionDescription += "…";
			}
			return restrictionDescription;
		}


		public void OnClickCharDetailsButton()
		{
			var window = GameObject.Instantiate(_detailsWindowPrefab).GetComponent<DetailsWindow>();
			window.Initialize(_unitVO);
			WindowManager.OpenWithModal(window, true);
		}

		public void OnClickCharMapButton(){
			CharMapSceneController.Load(_unitVO.shikihime_code, null);
		}
	}
}
