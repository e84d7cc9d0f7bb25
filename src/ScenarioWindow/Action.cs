/*
 * Defines the steps of a scenario scene as ScriptableObject actions, linked through next/prev,
 * that both play inside Unity and export as quoted script text. A scene starts an action through
 * RunAction, which records it as the owner's activeAction and then calls the subclass Run. Run
 * hands the work to SceneController, GameGlobal or ScenarioWindowGUI. Most actions finish by
 * calling Done: at once, after the shared countdown (StartTimer, then Update, then OnTimeout), or
 * from a completion callback. Done clears activeAction and starts the next action, or asks
 * SceneController for the next scene when the chain ends. The Export methods build the script text
 * for each action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ScenarioWindow
{
	/// <summary>
	/// シーン、選択肢の処理
	/// </summary>
	[Serializable]
	public class Action : ScriptableObject
	{
		public int		id;

		// このアクションを持っているシーン
		public StoryScene	owner;
		// 次のアクション
		public Action	next;
		// 前のアクション
		public Action	prev;
		// 0から順に遂行している番号
		public int		actionNum;


		/// <summary>
		/// When false, RunAction skips Run and goes straight to Done, so the step is passed over
		/// but the chain still moves on.
		/// </summary>
		public bool		active = true;
		// inspector Open/Close
		public bool		_expanded = true;


		// アクションの処理中に run 側で待つ必要がある場合用
		private bool	timerActive;
		/// <summary>
		/// Seconds left on the countdown; only read while timerActive is set, and reduced each
		/// frame by Update.
		/// </summary>
		private float	timer;

		public Action()
		{
		}

		/// <summary>
		/// Subclass overrides copy only their own fields into a fresh CreateInstance object.
		/// CopyBaseDataTo copies name, owner, active and _expanded, and neither copies id, next,
		/// prev or actionNum, so links and numbering on a copy are left to the caller.
		/// </summary>
		public virtual Action Copy()
		{
			return null;
		}

		/// <summary>
		/// Subclasses return their public serialized type field, so the value stored on the asset
		/// is what is reported.
		/// </summary>
		public virtual ActionType GetActionType()
		{
			return ActionType.none;
		}

		/// <summary>
		/// The owner comes from withOwner rather than this.owner, so a copy can be attached to a
		/// different scene.
		/// </summary>
		public void CopyBaseDataTo(Action ac, StoryScene withOwner)
		{
			ac.name = this.name;
			ac.owner = withOwner;
			ac.active = this.active;
			ac._expanded = this._expanded;
		}

		/// <summary>
		/// シーン初期化時に呼ばれる
		/// </summary>
		public virtual void Init()
		{
		}

		/// <summary>
		/// シーンから呼ばれる
		/// </summary>
		public void RunAction()
		{
			// This is set before Run because an action that completes synchronously calls Done
			// inside Run, and Done clears it; set afterwards, a finished action would stay marked
			// as active.
			owner.activeAction = this;

			if (active) {
				Run();
			}
			else {
				// Done still runs for an inactive action, so the still mode is switched off and
				// the next action or scene starts as usual.
				Done();
			}
		}

		/// <summary>
		/// アクションを動作させる処理
		/// </summary>
		protected virtual void Run()
		{
		}

		public virtual void Stop()
		{
			// Cancelling the timer stops a later OnTimeout; Done is not called, so the chain does
			// not move on to next.
			timerActive = false;
			owner.activeAction = null;
		}

		/// <summary>
		/// 毎フレーム呼ばれる処理
		/// </summary>
		public virtual void Update()
		{
			// While still mode is on, the countdown is frozen and the remaining time is kept for
			// when it resumes.
			if (SceneController.Instance.isStill)
				return;

			if (timerActive) {
				// Example: a 1.0 s timer at a deltaTime of about 0.016 reaches zero after roughly
				// 63 frames.
				timer -= Time.deltaTime;
				if (timer <= 0.0f) {
					// The flag is cleared before OnTimeout so the callback fires once and not
					// again on later frames.
					timerActive = false;
					OnTimeout();
				}
			}
		}

		/// <summary>
		/// Play完了時に呼ばれる
		/// </summary>
		protected void Done()
		{
			timerActive = false;
			// If still mode is on when the action finishes, the GUI still button handler is called
			// to turn it off before moving on.
			if (SceneController.Instance.isStill)
				ScenarioWindowGUI.Instance.OnClickStillButton();	// Still off
			owner.activeAction = null;
			// シーンを最後まで実行し終えた
			if (next != null) {
				// Synchronous actions chain through nested RunAction and Done calls, so a run of
				// instant actions runs within one call stack.
				next.RunAction();
			}else {
				// No next action means this scene's chain is finished.
				SceneController.Instance.RunNextScene();
			}
		}

		protected void StartTimer(float timeout)
		{
			// A zero or negative timeout starts no countdown, so OnTimeout never arrives; callers
			// handle that case by calling Done themselves.
			if (timeout > 0.0f) {
				timer = timeout;
				timerActive = true;
			}
			else {
				timerActive = false;
			}
		}


		protected virtual void OnTimeout()
		{
		}

	}

	/// <summary>
	/// 画面フェードのアクションを実行
	/// </summary>
	[Serializable]
	public class ScreenFadeAction : Action
	{
		public ActionType	type = ActionType.ScreenFade;

		public FadeType		fadeType;
		public FadeColor	fadeColor;

		public ScreenFadeAction()
		{
		}

		public override Action Copy()
		{
			ScreenFadeAction ac = ScriptableObject.CreateInstance(typeof(ScreenFadeAction)) as ScreenFadeAction;
			ac.fadeType = fadeType;
			ac.fadeColor = fadeColor;
			return ac;
		}

		public override ActionType GetActionType()
		{
			return type;
		}

		public string Export()
		{
			string command = "/effect ";

			// Any colour other than Black is exported as white; for example FadeIn with Black
			// gives "/effect blackin" inside double quotes.
			if (fadeType == FadeType.FadeOut) {
				if (fadeColor == FadeColor.Black) {
					command += "blackout";
				} else {
					command += "whiteout";
				}
			}
			else {
				if (fadeColor == FadeColor.Black) {
					command += "blackin";
				} else {
					command += "whitein";
				}
			}


			// Char plus string concatenation yields a string, so the command comes back wrapped in
			// literal double quotes.
			string data = '"' + command + '"';

			return data;
		}

		protected override void Run()
		{
			// FadeOut goes from alpha 0 to 1 and FadeIn from 1 to 0; Done is passed as the
			// callback, so the chain waits for the fade to finish.
			float from = (fadeType == FadeType.FadeOut) ? 0.0f : 1.0f;
			float to = (fadeType == FadeType.FadeOut) ? 1.0f : 0.0f;
			SceneController.Instance.ScreenFade(from, to, fadeColor, () => {
				Done();
			}
			);
		}
	}

	/// <summary>
	/// ウェイトアクション
	/// </summary>
	[Serializable]
	public class WaitAction : Action
	{
		public ActionType type = ActionType.Wait;

		public enum WaitOption
		{
			Seconds,
		}

		/// <summary>
		/// Seconds is the only option, and Run and Update do nothing for any other value.
		/// </summary>
		public WaitOption opt = WaitOption.Seconds;
		// Seconds
		public float waitTime = 1.0f;

		public WaitAction()
		{
		}

		public override Action Copy()
		{
			WaitAction ac = ScriptableObject.CreateInstance(typeof(WaitAction)) as WaitAction;
			ac.opt = this.opt;
			ac.waitTime = this.waitTime;
			return ac;
		}

		public override ActionType GetActionType()
		{
			return type;
		}

		public string Export()
		{
			// Seconds become milliseconds: a waitTime of 1.5 exports as "/sleep 1500" inside
			// double quotes.
			string data = '"' + "/sleep " + (waitTime * 1000f).ToString() +  '"';
			return data;
		}


		protected override void Run()
		{
			if (opt == WaitOption.Seconds) {
				// A wait of zero or less finishes at once, because StartTimer would start no
				// countdown.
				if (waitTime > 0.0f) {
					StartTimer(waitTime);
				}
				else {
					Done();
				}
			}
		}

		public override void Update()
		{
			// The countdown only advances for the Seconds option.
			if (opt == WaitOption.Seconds) {
				base.Update();
			}
		}

		protected override void OnTimeout()
		{
			Done();
		}
	}

	/// <summary>
	/// 背景変更
	/// </summary>
	[Serializable]
	public class ChangeBackgroundAction : Action
	{
		public ActionType type = ActionType.ChangeBackground;

		public Sprite image;

		public ChangeBackgroundAction()
		{
		}

		public override Action Copy()
		{
			ChangeBackgroundAction ac = ScriptableObject.CreateInstance(typeof(ChangeBackgroundAction)) as ChangeBackgroundAction;
			ac.image = this.image;
			return ac;
		}

		public override ActionType GetActionType()
		{
			return type;
		}
		public string Export()
		{
			// Without an image this exports the bare string "1", with no quotes added, unlike the
			// other exports.
			string imageName = image != null ? image.name : "1";
			string command = imageName;
			return command;
		}

		protected override void Run()
		{
			// The background changes and the action completes in the same frame, without a timer.
			SceneController.Instance.SetBackground(this);
			Done();
		}

		protected override void OnTimeout()
		{
			Done();
		}
	}

	/// <summary>
	/// キャラクター入場
	/// </summary>
	[Serializable]
	public class CharacterEnterAction : Action
	{
		public ActionType type = ActionType.CharacterEnter;

		public GameObject characterFab;
		public string characterName;
		/// <summary>
		/// Select is the default, and ExportLocation turns it into an empty quoted string.
		/// </summary>
		public SceneLocation location = SceneLocation.Select;
		public string poseName;
		public bool mirror = false; // 「左右反転」

		// for Inspector/GUI
		public int _poseIdx = -1;
		public GUIContent[] _poseNames;
		public List<_SpriteCacheEntry> _spriteCache;

		public CharacterEnterAction()
		{
		}

		public override Action Copy()
		{
			CharacterEnterAction ac = ScriptableObject.CreateInstance(typeof(CharacterEnterAction)) as CharacterEnterAction;

			ac.characterFab = characterFab;
			ac.characterName = characterName;
			ac.poseName = poseName;
			ac.location = location;
			ac.mirror = mirror;
			return ac;
		}

		public override ActionType GetActionType()
		{
			return type;
		}

		public string ExportLocation()
		{
			// Select or any unlisted location exports as an empty pair of quotes.
			string character_pos = string.Empty;
			//左右中央
			switch (location)
			{
				case SceneLocation.Left:
					character_pos = "左";
					break;
				case SceneLocation.Middle:
					character_pos = "中央";
					break;
				case SceneLocation.Right:
					character_pos = "右";
					break;
				default:
					break;
			}
			character_pos = '"' + character_pos + '"';
			return character_pos;
		}

		public string ExportCharaName()
		{
			string chara_name = '"' + characterName + '"';
			
			return chara_name;
		}

		public string ExportCharaPose()
		{
			// With no prefab there is no pose to read, so an empty string is exported.
			if(characterFab == null)
			{
				return string.Empty;
			}
			// The prefab is expected to hold one child per pose at index _poseIdx, whose first
			// child carries a UI Image; the sprite name must end in four digits.
			Transform pose = characterFab.transform.GetChild (_poseIdx);
			Sprite image = pose.GetChild (0).GetComponent<UnityEngine.UI.Image> ().sprite;
			string imageName = image != null ? image.name : string.Empty;
			// iru_ta_0001 最後の数字4桁のみ取得して数字部分を返す
			string poseNum = int.Parse(imageName.Substring(imageName.Length - 4, 4)).ToString();
			// Parsing through int drops leading zeros, so a sprite ending in 0120 exports as
			// "120".
			return poseNum;
		}

		public string ExportMirror()
		{
			// Mirroring is not exported, so this always returns an empty string.
			return string.Empty;
		}
    
		protected override void Run()
		{
			SceneController.Instance.EnterCharacter(this);

      		// The entry time is fixed at one second, so the action always completes through
      		// OnTimeout after EnterCharacter, and the wait pauses during still mode.
      		float enter_time = 1.0f;
			if (enter_time > 0f) {
				StartTimer(enter_time);
			} else {
				Done();
			}
		}

		protected override void OnTimeout()
		{
			Done();
		}
	}

	/// <summary>
	/// キャラクター退場
	/// </summary>
	[Serializable]
	public class CharacterExitAction : Action
	{
		public ActionType type = ActionType.CharacterExit;

		public string characterName;
		public SceneLocation location = SceneLocation.Select;

		public Easing moveEasing;
		public Easing fadeEasing;

		public CharacterExitAction()
		{
		}

		public override Action Copy()
		{
			CharacterExitAction ac = ScriptableObject.CreateInstance(typeof(CharacterExitAction)) as CharacterExitAction;

			ac.characterName = characterName;
			ac.location = location;

			// Easing is a reference type, so each copy gets its own Easing objects and its timings
			// can be edited separately.
			ac.moveEasing = moveEasing.Copy();
			ac.fadeEasing = fadeEasing.Copy();

			return ac;
		}

		public override ActionType GetActionType()
		{
			return type;
		}

		public string Export()
		{
			// The exported text is a fixed hide command; the slot comes separately from
			// ExportLocation.
			string data = '"' + "非表示" + '"';
			return data;
		}
		public string ExportLocation()
		{
			string character_pos = string.Empty;
			//左右中央
			switch (location)
			{
				case SceneLocation.Left:
					character_pos = "左";
					break;
				case SceneLocation.Middle:
					character_pos = "中央";
					break;
				case SceneLocation.Right:
					character_pos = "右";
					break;
				default:
					break;
			}
			character_pos = '"' + character_pos + '"';
			return character_pos;
		}
    
		protected override void Run()
		{
			// The character is removed by name only; location is used only for export.
			SceneController.Instance.ExitCharacter(characterName);

			// Like entry, the exit waits a fixed one second before Done.
			float exit_time = 1.0f;
			if (exit_time > 0f) {
				StartTimer(exit_time);
			} else {
				Done();
			}
		}

		protected override void OnTimeout()
		{
			Done();
		}

	}

	/// <summary>
	/// キャラクター表情アクション
	/// </summary>
	[Serializable]
	public class CharacterPoseAction : Action
	{
		public ActionType type = ActionType.CharacterPose;

		public string characterName;
		public string poseName;
		public SceneLocation location;
		public bool mirror = false;
		public bool waitComplete;

		// for Inspector/GUI
		[NonSerialized] public int _poseIdx = -1;
		/// <summary>
		/// These editor fields are NonSerialized, so they are not saved with the asset;
		/// ExportCharaPose reads _characterFab and _poseIdx from here.
		/// </summary>
		[NonSerialized] public GUIContent[] _poseNames;
		[NonSerialized] public List<_SpriteCacheEntry> _spriteCache;
		[NonSerialized] public GameObject _characterFab;

		public CharacterPoseAction()
		{
		}

		public override Action Copy()
		{
			CharacterPoseAction ac = ScriptableObject.CreateInstance(typeof(CharacterPoseAction)) as CharacterPoseAction;

			ac.characterName = this.characterName;
			ac.poseName = poseName;
			ac.mirror = this.mirror;
			ac.waitComplete = this.waitComplete;
			ac.location = this.location;
			return ac;
		}

		public override ActionType GetActionType()
		{
			return type;
		}

		public string ExportLocation()
		{
			string character_pos = string.Empty;
			//左右中央
			switch (location) {
				case SceneLocation.Left:
					character_pos = "左";
					break;
				case SceneLocation.Middle:
					character_pos = "中央";
					break;
				case SceneLocation.Right:
					character_pos = "右";
					break;
			}
			character_pos = '"' + character_pos + '"';
			return character_pos;
		}

		public string ExportCharaPose()
		{
			if(_characterFab == null)
			{
				return string.Empty;
			}
			// Same pose lookup as CharacterEnterAction: child _poseIdx, then its first child's
			// Image sprite, whose name must end in four digits.
			Transform pose = _characterFab.transform.GetChild (_poseIdx);
			Sprite image = pose.GetChild (0).GetComponent<UnityEngine.UI.Image> ().sprite;
			string imageName = image != null ? image.name : string.Empty;
			// iru_ta_0001 最後の数字4桁のみ取得して数字部分を返す
			string poseNum = int.Parse(imageName.Substring(imageName.Length - 4, 4)).ToString();
			return poseNum;
		}

		protected override void Run()
		{
			// The pose changes and the action completes in the same frame.
			SceneController.Instance.SetCharacterPose(this);
			Done();
		}

		protected override void OnTimeout()
		{
			Done();
		}
	}

	/// <summary>
	/// 効果音
	/// </summary>
	[Serializable]
	public class PlaySoundAction : Action
	{
		public ActionType type = ActionType.PlaySound;

		public AudioClip clip;

		public PlaySoundAction()
		{
		}

		public override Action Copy()
		{
			PlaySoundAction ac = ScriptableObject.CreateInstance(typeof(PlaySoundAction)) as PlaySoundAction;
			ac.clip = this.clip;
			return ac;
		}

		public override ActionType GetActionType()
		{
			return type;
		}

		public string Export()
		{
			// A missing clip exports as an empty quoted string.
			string clipName = clip != null ? clip.name : string.Empty;
			string data = '"' + clipName + '"';

			return data;
		}

		protected override void Run()
		{
			GameGlobal.Instance.PlaySound(clip);
			Done();
		}
	}

	/// <summary>
	/// 音楽開始
	/// </summary>
	[Serializable]
	public class StartMusicAction : Action
	{
		public ActionType type = ActionType.StartMusic;

		public AudioClip clip;

		public StartMusicAction()
		{
		}

		public override Action Copy()
		{
			StartMusicAction ac = ScriptableObject.CreateInstance(typeof(StartMusicAction)) as StartMusicAction;
			ac.clip = this.clip;
			return ac;
		}

		public override ActionType GetActionType()
		{
			return type;
		}

		public string Export()
		{
			// Unlike PlaySoundAction, a missing clip exports as an empty string with no quotes.
			string clipName = clip != null ? '"' + clip.name + '"' : string.Empty;
			string data = clipName;

			return data;
		}

		protected override void Run()
		{
			// 音楽再生
			SceneController.Instance.StartMusic(this);
			Done();
		}
	}

	/// <summary>
	/// 音楽終了
	/// </summary>
	[Serializable]
	public class StopMusicAction : Action
	{
		public ActionType type = ActionType.StopMusic;

		public StopMusicAction()
		{
		}

		public override Action Copy()
		{
			StopMusicAction ac = ScriptableObject.CreateInstance(typeof(StopMusicAction)) as StopMusicAction;
			return ac;
		}

		public override ActionType GetActionType()
		{
			return type;
		}
		
		public string Export()
		{
			string data = '"' + "stop" + '"';

			return data;
		}

		protected override void Run()
		{
			// Stopping goes straight to GameGlobal, while StartMusicAction goes through
			// SceneController.
			GameGlobal.Instance.StopMusic();
			Done();
		}

	}

	/// <summary>
	/// 選択肢
	/// </summary>
	[Serializable]
	public class ButtonsAction : Action
	{
		public ActionType type = ActionType.Buttons;

		/// <summary>
		/// Starts as an empty array, so buttons.Length can be read on a new instance.
		/// </summary>
		public ButtonDef[] buttons = new ButtonDef[0];

		public ButtonsAction()
		{
		}

		public override Action Copy()
		{
			ButtonsAction ac = ScriptableObject.CreateInstance(typeof(ButtonsAction)) as ButtonsAction;
			// Each ButtonDef is copied through its own Copy; the ref local writes each result
			// straight into the new array slot.
			ac.buttons = new ButtonDef[this.buttons.Length];
			for (int lpct = 0; lpct < buttons.Length; lpct++) {
				ref ButtonDef button = ref ac.buttons[lpct];
				button = buttons[lpct].Copy();
			}
			return ac;
		}

		public override ActionType GetActionType()
		{
			return type;
		}

		public string Export()
		{
			// With fewer than two buttons, an error is logged and an empty string is exported.
			if (this.buttons.Length <= 1) {
				Debug.unityLogger.LogError("The number of buttons is insufficient", "ボタンが2つ以上ありません");
			}
			// Only the first two buttons are written, each as s_opt2 of its first action, then the
			// button text. For example, A/Yes and B/No give "/case \nA: Yes \nB: No" wrapped in
			// quotes.
			string scenarioData = this.buttons.Length <= 1 ? string.Empty : string.Format('"' + "/case \n{0}: {1} \n{2}: {3}",
				this.buttons[0].actions[0].s_opt2,
				this.buttons[0].text,
				this.buttons[1].actions[0].s_opt2,
				this.buttons[1].text) +
				'"';

			return scenarioData;
		}
    
		protected override void Run()
		{
			// Run does not call Done; the GUI calls OnButton when a choice is made, and only then
			// does the chain continue.
			ScenarioWindowGUI.Instance.ShowButtons(actionNum, this.buttons, OnButton);
		}

		private void OnButton()
		{
			Done();
		}
	}

	/// <summary>
	/// 台詞
	/// </summary>
	[Serializable]
	public class DialogueAction : Action
	{
		public ActionType type = ActionType.Dialogue;

		public SceneLocation talkerLocation;
		public string talkerName;
		public string talkerPoseName;

		// 立ち絵対応後
		public int _characterIdx;
		public string characterName;
		/// <summary>
		/// Starts as an empty array so editor code can read its length before it is filled.
		/// </summary>
		public GUIContent[] _characters = new GUIContent[0];

		public string text;
		public TextSize textSize = TextSize.Medium;	// 「a. Text Size*」

		public AudioClip clip;

		public DialogueAction ()
		{
		}

		public override Action Copy()
		{
			DialogueAction ac = ScriptableObject.CreateInstance(typeof(DialogueAction)) as DialogueAction;
			ac.talkerLocation = this.talkerLocation;
			ac.talkerPoseName = this.talkerPoseName;
			ac.characterName = this.characterName;
			ac.text = this.text;
			ac.textSize = this.textSize;
			return ac;
		}

		public override ActionType GetActionType()
		{
			return type;
		}
		
		public string ExportName()
		{
			// The export uses characterName, not talkerName.
			string chara_name = '"' + characterName + '"';
			return chara_name;
		}

		// カンマ入りの文章を、string.Format で ToString() を呼んだ場合にカンマが分離されてしまうので、エスケープしておく
		public string ExportMessage()
		{
			string text_with_double_quote_str = '"' + text + '"';
			return text_with_double_quote_str;
		}

		public string ExportTextSize()
		{
			// Small exports as "0", Large as "2", and Medium or any other value as an empty
			// string.
			switch (textSize)
			{
				case TextSize.Small:
					return "0";
				case TextSize.Medium:
					return string.Empty;
				case TextSize.Large:
					return "2";
				default:
					return string.Empty;
			}
		}

		public string ExportLocation()
		{
			// Unlike the other location exports, an unlisted location here returns null instead of
			// an empty quoted string.
			string character_pos = null;
			//左右中央
			switch (talkerLocation)
			{
				case SceneLocation.Left:
					character_pos = '"' + "左" + '"';
					break;
				case SceneLocation.Middle:
					character_pos = '"' + "中央" + '"';
					break;
				case SceneLocation.Right:
					character_pos = '"' + "右" + '"';
					break;
				default:
					break;
			}
			return character_pos;
		}

		public string ExportPose()
		{
			// The pose name is returned as stored, with no quotes.
			return talkerPoseName;
		}
    
		protected override void Run()
		{
			// ボイスを再生
			GameGlobal.Instance.PlaySound(clip);

			// 表示終了までブロック
			SceneController.Instance.ShowDialogue(this, OnDialogueDone);
		}

		private void OnDialogueDone()
		{
			Done();
		}
	}

	/// <summary>
	/// ノベル内シーンへのジャンプ
	/// </summary>
	[Serializable]
	public class GotoAction : Action
	{
		public ActionType type = ActionType.Goto;

		public string labelName;
		public GotoOption gotoOpt;

		// ラベルにジャンプするかシーン指定かどうか
		public bool gotoSceneLabel = false;

		public GotoAction()
		{
		}

		public override Action Copy()
		{
			GotoAction ac = ScriptableObject.CreateInstance(typeof(GotoAction)) as GotoAction;
			ac.labelName = this.labelName;
			ac.gotoOpt = this.gotoOpt;
			ac.gotoSceneLabel = this.gotoSceneLabel;
			return ac;
		}

		public override ActionType GetActionType()
		{
			return type;
		}

		public string Export()
		{
			// Example: a labelName of end exports as "/goto end" inside double quotes.
			string data = '"' + "/goto " + this.labelName + '"';
			return data;
		}
    
		protected override void Run()
		{		
			// Done is not called here; SceneController.Goto receives the option, label and this
			// action's position and decides what runs next.
			SceneController.Instance.Goto(gotoOpt, labelName, actionNum);
		}
	}

	[Serializable]
	public class LabelAction : Action
	{
		public ActionType type = ActionType.Label;

		public string labelName;

		public LabelAction()
		{
		}

		public override Action Copy()
		{
			LabelAction ac = ScriptableObject.CreateInstance(typeof(LabelAction)) as LabelAction;
			ac.labelName = this.labelName;
			return ac;
		}

		public override ActionType GetActionType()
		{
			return type;
		}

		public string Export()
		{
			// Only the label name is exported, wrapped in double quotes.
			string data = '"' + this.labelName + '"' ;
			return data;
		}
    
		protected override void Run()
		{
			// A label only marks a place in the chain, so running it passes straight on.
			Done();
		}

	}


	/// <summary>
	/// キャラクターフェード等で使用する変数
	/// </summary>
	[Serializable]
	public class Easing
	{
		/// <summary>
		/// Duration in seconds, defaulting to 1.0; it is the only value Copy carries over.
		/// </summary>
		public float time = 1.0f;

		public Easing()
		{
		}

		public Easing Copy()
		{
			Easing eas = new Easing();
			eas.time = this.time;
			return eas;
		}
	}
}
