using System;
using System.Collections.Generic;
using System.Linq;

using Jalriren.Battle.Unit;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using Jalriren.VO;

using UnityEngine;

using Color = UnityEngine.Color;
using Jalriren.Util;
using Scenes.ExpeditionMenu.Battle;
using Jalriren.Sound;

// Manages the faces ( Face.cs ) of the own party
namespace Jalriren.Battle.UI
{
	/// <summary>
	/// Binds the own party's units to the Face slots by party index and forwards action and cast
	/// events to the matching slot.
	/// </summary>
	public class FaceManager : MonoBehaviour
	{
		public Face [ ] faces ;

		public FaceIconAsset faceIcons ;

		public BuffIconAsset buffIconAsset ;

		public SEContainer tabclickSE ;

		public BattleUIManager battleUIManager { get ; private set ; }

		public void Initialize ( BattleUIManager a_battleUIManager , List<OwnBattleUnit> a_ownBattleUnitList )
		{
			battleUIManager = a_battleUIManager ;

			int i = 0 ;
			// Every slot is hidden and numbered by array order first, so slots with no first-order
			// unit stay hidden.
			foreach ( var face in faces )
			{
				face.gameObject .SetActive ( false ) ;

				face .SetSlotNo ( i++ ) ;
			}

			for ( int i2 = 0 ; i2 < a_ownBattleUnitList.Count ; i2++ )
			{
				OwnBattleUnit unit = a_ownBattleUnitList [ i2 ] ;
				   
				if ( unit.unitVO.in_first_order_party == false )
					continue ;

				// current_party_unit_index must be inside faces, or this throws an index error.
				Face face = faces [ unit.info .current_party_unit_index ] ;
				face.gameObject .SetActive ( true ) ;

				face .Initialize ( this , unit.info ) ;
			}

			// Removed again in Dispose; that must run before this object goes away, or the battle
			// VO keeps a reference to it.
			App .core .currentBattleVO .OnChangePartyAction += onChangePartyAction ;
		}

		public void FaceSwitch ( int faceIndex , int unitAppearanceCode )
		{
			Face faceData = faces [ faceIndex ] ;

			// The code is looked up among the Shikihime master codes. Anything not found is
			// treated as an NPC code.
			bool isShikihime = MasterVO.Instance.ShikihimeMasterVOs.Select ( a => a.code ) .Contains ( unitAppearanceCode ) ;
			string image_name ;
			if(isShikihime )
				image_name = UnitVO .GetImageNameFromAppearanceCode ( unitAppearanceCode ) ;
			else
				image_name = NpcMasterVO .GetImageNameFromNpcCode ( unitAppearanceCode ) ;

			var face = AssetBundlePaths .battle_face_path + image_name ;
			var mask_name = AssetBundlePaths .battle_face_mask_path  + image_name;
			
			Texture2D m_MaskImageTexture = faceIcons .GetShikihimeBattleTexture ( mask_name ) ;

			string shaderName = "UI/GradiateMask" ;

			var shader = Shader.Find ( shaderName ) ;

				//create a new material using the shader   
			var mat = new Material ( shader ) ;

				// apply the mask texture to the material (it will mask out the shape in the shader )
			mat.SetTexture ( "_MaskTex" , m_MaskImageTexture ) ;

				//Apply the material to the Image that you want   
			faceData .faceImage .material = mat ;

			faceData .faceImage .texture = faceIcons .GetShikihimeBattleTexture ( face ) ;
			faceData .faceImage .color = Color .white ;
		}

		public void Dispose ( )
		{
			foreach ( var face in faces )
			{
				ClearFaceSkill ( face ) ;
				face .Dispose ( ) ;
			}

			// The battle VO may already be gone at teardown, so the unsubscribe is skipped then.
			if ( App .core .currentBattleVO != null )
				App .core .currentBattleVO .OnChangePartyAction -= onChangePartyAction ;
		}

		public void Action( UnitVOBase unitVO )
		{
			Face face = FindFace ( unitVO ) ;
			if ( face == null )
				return ;

			// it changes color of atb to flash .
			face .Flash ( ) ;

			// delete the skill description under the face .
			ClearFaceSkill ( face ) ;
		}

        public void ClearFaceSkill( Face face )
        {
            // delete the skill described under the face .( it sends emptiness to so that it will disappear. )
            face .SetSkillAndTarget ( String.Empty ) ;
        }

		// declare action .
		public void CastAction( UnitVO unitVO , BattleTargetLow targetLow )
		{
			// a null targetLow clears the skill description under the face.
			Face a_face = FindFace ( unitVO ) ;
			if ( a_face == null )
				return ;

			if ( targetLow == null )
			{
				ClearFaceSkill ( a_face ) ;
			}
			else
			{
				// set the name of the skill being used under the face.
				ActiveAbilityVO vo = targetLow.activeAbilityVO ;
				a_face .SetSkillAndTarget ( vo.name , true ) ;
			}
		}

		// it finds face with slot number specified.
		public Face FindSlot ( int slotNo )
		{
			return  faces .FirstOrDefault ( f => f.slotNo == slotNo ) ;
		}

		// find the face from unit information .
		private Face FindFace ( UnitVOBase unitVO )
		{
			foreach ( var face in faces )
			{
				if ( face.unitInfo == null )
					continue ;

				// Faces are matched by unit id, not by reference.
				if ( face.unitInfo.id == unitVO.id )
					return face ;
			}

			return null ;
		}

		void onChangePartyAction ( int status )
		{
			// Status 1 clears every slot's skill name. Other values do nothing here.
			if ( status == 1 )
			{
				foreach ( var face in faces )
				{
					face .SetSkillAndTarget ( String.Empty ) ;
				}
			}
		}
	}
}
