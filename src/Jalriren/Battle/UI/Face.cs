/*
 * Drives one party member's battle slot: a shader-masked portrait, HP and MP gauges with texts, a
 * death mark, the ATB gauge and buff icons. FaceManager activates the slot, numbers it with
 * SetSlotNo and calls Initialize. Initialize first resets everything through ClearSlot and then
 * binds a PlayerBattleUnitInfo. While unitInfo is set, Update refreshes every gauge from it each
 * frame and tints the HP gauge red when HP runs low; while unitInfo is null, Update does nothing.
 * Dispose drops the buff frame, the manager and the unit, and blanks the portrait and name.
 */
using System;
using System.Linq;

using Jalriren.Battle.BattleInfo;
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.VO;


using UnityEngine;
using UnityEngine.UI;

using Color = UnityEngine.Color;

using Jalriren.Core.AssetBundle;
using Jalriren.Battle.Unit;
using Jalriren.Battle.UI;
using System.IO;

// Face of a party character: HP, MP, ATB gauge and buff icons
namespace Jalriren.Battle.UI
{
	public class Face : MonoBehaviour
	{
		public RawImage faceImage ;

		public Image hpGauge ;
		public Text hpText ;
		public Image mpGauge ;
		public Text mpText ;

		public GameObject buffIconParentGO ;
		public GameObject debuffIconParentGO ;

		public GameObject deathMarkGO ;

		public Text charaName ;

		public ATBGauge _atbGauge ;

		public PlayerBattleUnitInfo unitInfo { get ; private set ; }

		public Text _jobLevelText ;
		/// <summary>
		/// Stays -1 until FaceManager assigns the slot's position in its faces array (0, 1, 2, …);
		/// FindSlot looks slots up by this value.
		/// </summary>
		int _slotNo = - 1 ;
		public int slotNo
		{
			get { return _slotNo ; }
		}

		/// <summary>
		/// An eight-character name is the shortest that SetSkillAndTarget cuts.
		/// </summary>
		const int s_NameLimitLength = 7 ;
		GoTween skillNameMoveTween ;
		/// <summary>
		/// Stays null until HP first falls under 30 percent in Update.
		/// </summary>
		Material _redHpMaterial ;
		public void SetSlotNo( int i )
		{
			Debug .unityLogger .Log ( "Face.SetSlotNo:" + i ) ;
			_slotNo = i ;
		}

		FaceManager _faceManager ;
		BattleBuffFrame _buffFrame ;

		public void Initialize( FaceManager faceManager , PlayerBattleUnitInfo a_unitInfo )
		{
			_faceManager = faceManager ;

			// The reset runs before the null check, so passing a null unit leaves a grey, empty
			// slot whose Update skips all work.
			ClearSlot ( ) ;

			if ( a_unitInfo == null )
				return ;

			unitInfo = a_unitInfo ;

			_atbGauge.Initialize ( unitInfo ) ;

			var buff_icon_asset = faceManager.buffIconAsset ;
			_buffFrame = new BattleBuffFrame ( buff_icon_asset, buffIconParentGO ) ;

			// Only the file name without extension of face_name is kept, so a face_name such as
			// "dir/hero.png" gives battle_face_path + "hero"; the mask uses the same name under
			// battle_face_mask_path.
			var face = AssetBundlePaths .battle_face_path + Path.GetFileNameWithoutExtension( unitInfo .face_name ) ;
			var mask_name = AssetBundlePaths .battle_face_mask_path  + Path .GetFileNameWithoutExtension ( unitInfo.face_name ) ;
			
				//The graphic to modulate with the shader   

			var m_MaskImageTexture = faceManager .faceIcons .GetShikihimeBattleTexture ( mask_name ) ;

			// A new Material is created on each Initialize; the GradiateMask shader cuts the
			// portrait to the shape held in _MaskTex.
			string shaderName = "UI/GradiateMask" ;

			var shader = Shader.Find ( shaderName ) ;

				//create a new material using the shader   
			var mat = new Material ( shader ) ;

				//apply the mask texture to the material (it will mask out the shape in the shader)   
			mat.SetTexture ( "_MaskTex" , m_MaskImageTexture ) ;

				//Apply the material to the Image that you want   
			faceImage .material = mat ;

			faceImage .texture = faceManager .faceIcons .GetShikihimeBattleTexture ( face ) ;
			// White undoes the grey tint that ClearSlot gives an empty slot.
			faceImage .color = Color .white ;

			// HP / MP
			hpGauge .fillAmount = ( float )unitInfo .real_hp / ( float )unitInfo .max_hp ;
			// Fill is the current/max ratio, e.g. 45 of 60 MP gives 0.75; Update recalculates both
			// gauges every frame.
			mpGauge .fillAmount = ( float )unitInfo .real_mp / ( float )unitInfo .max_mp ;

			deathMarkGO.SetActive ( unitInfo.alive == false ) ;

			charaName.text = a_unitInfo.name ;
			// From here the unit's buff notifications reach the new buff frame, whose icons Update
			// then advances.
			unitInfo .OnBuffNotify += _buffFrame .BuffNotify ;

			_jobLevelText .text = "Lv" + a_unitInfo .job_level ;

			// clear the skill name
			SetSkillAndTarget ( string .Empty ) ;
		}

		// clear slot data
		void ClearSlot ( )
		{
			// Gives the slot its empty look: full gauges, blank texts, a grey untextured portrait
			// and no unit.
			_atbGauge .Clear ( ) ;

			SetSkillAndTarget ( String.Empty ) ;

			if ( _buffFrame != null )
			{
				_buffFrame .Dispose ( ) ;
				_buffFrame = null ;
			}

			hpText.text = string.Empty ;
			mpText.text = string.Empty ;

			hpGauge .fillAmount = 1 ;
			mpGauge .fillAmount = 1 ;

			faceImage.color = Color .gray ;
			faceImage.texture = null ;

			charaName.text = string.Empty ;

			// With unitInfo null, Update returns at once, so the slot stays in this state until
			// the next Initialize.
			unitInfo = null ;
		}

		public void Dispose ( )
		{
			// Unlike ClearSlot, this leaves the gauges, texts and ATB gauge as they are, and it
			// also forgets the FaceManager.
			SetSkillAndTarget ( String.Empty ) ;

			if ( _buffFrame != null )
			{
				_buffFrame .Dispose ( ) ;
				_buffFrame = null ;
			}

			_faceManager = null ;

			faceImage .texture = null ;
			charaName.text = string.Empty ;

			unitInfo = null ;
		}

		// per frame update .
		void Update()
		{
			if (unitInfo == null)
				return ;

			if ( _buffFrame != null )
			{
				// A living unit's buff icons are advanced; a dead unit's icons are cleared on
				// every frame it stays dead.
				if ( unitInfo .alive )
				{
					_buffFrame .Update ( ) ;
				}
				else
				{
					_buffFrame .Clear ( true ) ;
				}
			}

			deathMarkGO .SetActive ( unitInfo .alive == false ) ;

			_atbGauge .UpdateGauge ( ) ;

			hpGauge.fillAmount = ( float )unitInfo.real_hp / ( float )unitInfo.max_hp ;
			hpText .text = unitInfo .real_hp .ToString ( ) ;

			if ( hpGauge != null )
			{
				// Below 30 percent, e.g. 25 of 100 HP (0.25), the gauge uses the red material; at
				// 30 of 100 (0.3) it goes back to its default material. If the Custom/Red shader
				// is not found, the material is left as it was.
				if ( hpGauge.fillAmount < 0.3f )
				{
					Shader shader = Shader.Find ( "Custom/Red" ) ;
					if ( shader != null )
					{
						// The red Material is built once and reused on later frames under the threshold.
						if ( _redHpMaterial == null )
							_redHpMaterial = new Material ( shader ) ;
						hpGauge .material = _redHpMaterial ;
					}
				}
				else
				{
					hpGauge .material = hpGauge .defaultMaterial ;
				}
			}

			mpGauge.fillAmount = ( float )unitInfo.real_mp / ( float )unitInfo.max_mp ;
			mpText .text = unitInfo .real_mp .ToString ( ) ;
		}

		// flash the ATB gauge .
		public void Flash ( )
		{
			_atbGauge.Flash ( ) ;
		}

		// skill name setting ( names longer than the limit are cut and get "…" appended )
		public void SetSkillAndTarget( string a_skillName , bool isActive = false )
		{
			// For "Fireball Strike" (15 characters) the loop copies the first 7, "Firebal", and
			// appends "…"; names of 7 or fewer characters are left unchanged.
			int length = a_skillName .Length ;
			if ( a_skillName.Length > s_NameLimitLength )
			{
				string cutNameString = String.Empty ;

				for ( int i = 0 ; i < s_NameLimitLength ; ++i )
				{
					cutNameString += a_skillName [ i ] ;
				}

				cutNameString += "…" ;

				a_skillName = cutNameString ;
			}
		}

		//  dispose ( stop )
		void DisposeskillNameMoveTween ( )
		{
			// Completing and then destroying ends the tween before the reference is dropped; with
			// no tween, nothing happens.
			if ( skillNameMoveTween != null )
			{
				skillNameMoveTween .complete ( ) ;
				skillNameMoveTween .destroy ( ) ;
				skillNameMoveTween = null ;
			}
		}

		GameObject _draggingObject ;

		/// <summary>
		/// Moves obj under the pointer by converting the screen position into a point local to the
		/// battle canvas, through the camera named UICamera.
		/// </summary>
		void SetPosition ( GameObject obj , UnityEngine.EventSystems.PointerEventData pointerEventData )
		{
			Vector2 localPoint ;
			UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle (
				_faceManager .battleUIManager .canvasGO .GetComponent<RectTransform>( ) ,
				pointerEventData .position ,
				Camera .allCameras .FirstOrDefault ( c => c .name == "UICamera" ) ,
				out localPoint ) ;
			obj .GetComponent<RectTransform> ( ) .anchoredPosition = localPoint ;
		}
	}
}
