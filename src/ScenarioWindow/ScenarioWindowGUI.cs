using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

namespace ScenarioWindow
{
	/// <summary>
	/// Forwards clicks to the DialogueController. PointerOver only records hover.
	/// </summary>
	public class MouseOverDetect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {
		public DialogueController controller;

		public bool PointerOver {get;set;}
		void Start () {
			PointerOver = false;
		}

		public void OnPointerEnter(PointerEventData eventData){
			PointerOver = true;
		}

		public void OnPointerExit(PointerEventData eventData){
			PointerOver = false;
		}
		public void OnPointerClick(PointerEventData eventData){
			// controller must be assigned, or every click throws.
			controller.TriggerClick ();
		}
	}

	[Serializable]
	public class ScenarioDataAsset : MonoBehaviour
	{
		[SerializeField]
		public AudioClip menuMusic;
		[SerializeField]
		public StoryScene[] scenes = new StoryScene[0];
		[SerializeField]
		public int designWidth = 1024;
		[SerializeField]
		public int designHeight = 768;
		[SerializeField]
		public float pixelsPerUnit = 100f;
		[SerializeField]
		public bool clearOnSceneChange = true;
		[SerializeField]
		public bool gameObjectsToo = true;
		[SerializeField]
		public bool manageGameSettings = true;
		[SerializeField]
		public bool resolutionSettingsActive = true;
		[SerializeField]
		public float autoDialogueSpeed = 1.0f;
	}

	[Serializable]
	public struct ActionOptDef {
		public enum Action {
			None = 0,
			Goto = 1,
		}
		public ActionOptDef.Action act;
		[SerializeField]
		public string s_opt1;
		[SerializeField]
		public string s_opt2;
		[SerializeField]
		public string s_opt3;
		[SerializeField]
		public GotoOption goOpt;

		public ActionOptDef Copy () {
			ActionOptDef a = new ActionOptDef ();
			a.act = act;
			a.s_opt1 = s_opt1;
			a.s_opt2 = s_opt2;
			a.s_opt3 = s_opt3;
			a.goOpt = goOpt;
			return a;
		}
	}

	[Serializable]
	public struct ButtonDef {
		[SerializeField]
		public string text;
		[SerializeField]
		public ActionOptDef[] actions;

		public ButtonDef Copy () {
			ButtonDef b = new ButtonDef ();
			b.text = text;
			// actions must not be null. The copy gets its own array.
			b.actions = new ActionOptDef[actions.Length];
			for (int i = 0; i < actions.Length; i++) {
				b.actions[i] = actions[i].Copy ();
			}
			return b;
		}
	}

	[Serializable]
	public struct VinomaConditionDef {
		[SerializeField]
		public string opt1;
		[SerializeField]
		public string opt2;

		public VinomaConditionDef Copy () {
			VinomaConditionDef b = new VinomaConditionDef ();
			b.opt1 = opt1;
			b.opt2 = opt2;
			return b;
		}
	}

	/// <summary>
	/// This script object contains all the internal data and renders the dialogue user interface.
	/// </summary>
	public class ScenarioWindowGUI : MonoBehaviour
	{

		static public ScenarioWindowGUI Instance {get; private set;}
		public DialogueController dialogueController {get; private set;}
		public IDialogueTextHandler dialogueTextHandler {get; private set;}

		#region visual elements
		[Header("Group")]
		/// <summary>
		/// The visual element that holds the story section
		/// </summary>
		public GameObject StoryMenu;
		public GameObject mainMenu;

		[Header("Background")]
		/// <summary>
		/// The visual element that represents image of the background
		/// </summary>
		public GameObject backgroundPanel;
		/// <summary>
		/// The visual element that represents image fade panel
		/// </summary>
		public GameObject fadePanel;

		[Header("Dialogue Panel")]
		/// <summary>
		/// The visual element that represents the dialogue panel
		/// </summary>
		public GameObject dialoguePanel;
		/// <summary>
		/// A visual element that receives the name of the person speaking 
		/// </summary>
		public Text conversationName;
		/// <summary>
		/// A visual element that receives the text of the conversation
		/// </summary>
		public Text conversationText;

		public GameObject MouseOverPanel;
		/// <summary>
		/// A array of visual elements dedicated to returning the response buttons.
		/// </summary>
		public Button[] responseButtons = new Button[2];

		[Header("Player Response")]
		public GameObject responseButtonsPanel;

		[Header("Buttons")]
		public GameObject stillButton;
		public GameObject skipButton;
		#endregion


		// LOCAL VARIABLES

		private GameObject activePanel;

		// CALLBACK VARIABLES

		/// <summary>
		/// Callback to fire while pressing a response button.
		/// </summary>
		Action buttonsCallback;
		/// <summary>
		/// Definition of the buttons, stored while pressing a response button.
		/// </summary>
		ButtonDef[] buttonsDefs;
		/// <summary>
		/// The action num responsible for the current response buttons shown.
		/// </summary>
		int buttonsActionNum;
		/// <summary>
		/// General flag if we have buttons active. Used for hiding and restoring buttons if we want to see the "still" the art.
		/// </summary>
		bool haveButtons = false;


		/// <summary>
		/// Awake this instance. 
		/// </summary>
		void Awake ()
		{
			// The last instance to wake becomes Instance, and destroying any instance sets it to
			// null.
			Instance = this;

			// Survives scene loads, along with the DialogueController added below.
			DontDestroyOnLoad (this.gameObject);

			dialogueTextHandler = null;
			// dialogueTextHandler stays null when conversationText is unassigned or lacks an
			// IDialogueTextHandler.
			if (conversationText != null) {
				dialogueTextHandler = conversationText.gameObject.GetComponent<IDialogueTextHandler> ();
			}

			dialogueController = this.gameObject.AddComponent<DialogueController> ();

			mainMenu.SetActive(true);
			StoryMenu.SetActive(false);
		}

		/// <summary>
		/// Raises the destroy event. Delete the Singleton Instance.
		/// </summary>
		void OnDestroy () 
		{
			Instance = null;
		}

		void Update () {
		// Marks the mouse as taken by the UI for this frame. InputManager clears the flag in
		// LateUpdate.
		if (EventSystem.current.IsPointerOverGameObject ()) {
			InputManager.MouseHandled = true;
		}
	}

		/// <summary>
		/// Quit the game and turn off the GAME!
		/// </summary>
		public void QuitGame () 
		{
			Application.Quit ();
		}

	/// <summary>
	/// Shows Section where the game is played and/or where the visual novel plays.
	/// </summary>
	public void ShowStoryPanel () 
	{
		StoryMenu.SetActive (true);
		mainMenu.SetActive (false);
	}

		/// <summary>
		/// Shows Main Menu.
		/// </summary>
		public void ShowStartMenu () 
		{
			StoryMenu.SetActive (false);
			mainMenu.SetActive (true);
		}

		/// <summary>
		/// Hides the speaker name and the dialogue text.
		/// </summary>
		public void DialogueOff()
		{
			conversationName.gameObject.SetActive (false);
			conversationText.gameObject.SetActive (false);
		}

		/// <summary>
		/// Shows the speaker name and the dialogue text, using a font size that matches the given text size.
		/// </summary>
		/// <param name="textSize">The size of the dialogue text.</param>
		public void DialogueOn(TextSize textSize)
		{
			// Any size other than Small or Large keeps 33.
			int fontSize = 33;
			conversationName.gameObject.SetActive (true);
			switch (textSize) {
			case TextSize.Small:
				fontSize = 23;
				break;
			case TextSize.Large:
				fontSize = 80;
				break;
			}
			conversationText.fontSize = fontSize;
			conversationText.gameObject.SetActive (true);
		}

		/// <summary>
		/// Starts the game.
		/// </summary>
		public void StartNewGame () 
		{
			GameGlobal.Instance.StopMusic ();
			SceneController.Instance.StartNewGame ();
		}

		public void OnResponseButton (int id) {
			// Buttons are numbered from 1, so id 1 selects buttonsDefs[0].
			id--;
			if (buttonsDefs == null || id < 0 || id >= buttonsDefs.Length) {
				Debug.LogError ("The button ID is invalid, it should be from 1 to the number of buttons shown.");
				return;
			}
			responseButtonsPanel.SetActive(false);
			// Cleared only when it referred to the panel just hidden.
			if (activePanel == responseButtonsPanel) {
				activePanel = null;
			}
			ButtonDef bDef = buttonsDefs[id];
			// Cleared before acting, so a repeated click on the same set of buttons fails the null
			// check above and does nothing.
			buttonsDefs = null;

			List<ActionOptDef> responses = new List<ActionOptDef> ();
			// Actions other than Goto are skipped.
			for (int i = 0; i < bDef.actions.Length; i++) {
				if (bDef.actions[i].act == ActionOptDef.Action.Goto) {
					responses.Add (bDef.actions[i]);
				}
			}

			if (responses.Count > 0) {
				if (responses.Count > 1) {
					Debug.LogWarning ("There can be only one goto action in a button. The first one will now be performed and the rest ignored.");
				}
				// Only the first Goto runs, passing the action number that showed these buttons.
				SceneController.Instance.Goto (responses[0].goOpt, responses[0].s_opt2, buttonsActionNum);
			} else if (buttonsCallback != null) {
				buttonsCallback ();
			}
		}

		public void ShowButtons (int actionNum, ButtonDef[] defs, Action callback)
		{
			buttonsCallback = callback;
			buttonsDefs = defs;
			buttonsActionNum = actionNum;

			// All buttons are hidden first, so none left from a longer earlier set stay visible.
			for (int j = 0; j < responseButtons.Length; j++) {
				responseButtons[j].gameObject.SetActive (false);
			}


			responseButtonsPanel.SetActive(true);
			// defs must not outnumber responseButtons. A button without a Text child ends the loop
			// and leaves the remaining buttons hidden.
			for (int i = 0; i < defs.Length; i++) {
				responseButtons[i].gameObject.SetActive (true);
				Transform t = responseButtons[i].transform.Find ("Text");
				if (t == null) {
					Debug.LogError ("The Button should have a child object called Text that has a Text component on it.");
					return;
				}
				Text txt = t.GetComponent<Text> ();
				if (txt == null) {
					Debug.LogError ("The Button should have a child object called Text that has a Text component on it.");
					return;
				}
				txt.text = defs[i].text;
			}
		}
		public void OnClickStillButton () 
		{
			// Each of these flips, so a second click restores the earlier view.
			dialoguePanel.SetActive (!dialoguePanel.activeSelf);
			stillButton.SetActive (!stillButton.activeSelf);
			skipButton.SetActive (!skipButton.activeSelf);
			// haveButtons means the still view hid the answer panel. The next toggle shows it
			// again, and a panel that was already hidden stays hidden.
			if (haveButtons) {
				responseButtonsPanel.SetActive (true);
				haveButtons = false;
			} else {
				if (responseButtonsPanel.activeSelf) {
					haveButtons = true;
					responseButtonsPanel.SetActive (false);
				}
			}
			// Flipped together with the panels above.
			SceneController.Instance.isStill = !SceneController.Instance.isStill;
		}

		public void OnClickSkipButton () 
		{
			// Skipping clears the loaded scenes before the main menu appears.
			SceneController.Instance.ClearScenes ();
			ShowStartMenu ();
		}
	}
}
