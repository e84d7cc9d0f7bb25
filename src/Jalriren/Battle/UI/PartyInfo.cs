/*
 * Shows one party's row: the player name, a face per unit, and a frame whose look depends on
 * whether the party is in battle. Initialize binds the BattlePartyVO, fills the faces and sets the
 * frame. UpdatePartyInfo is meant to be called repeatedly and redraws the frame only when the
 * party's in-battle state flips.
 */
using Jalriren.Core;
using System.Collections.Generic;

using Jalriren.VO;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jalriren.Util;

using Color = UnityEngine.Color;

// party information panel
namespace Jalriren.Battle.UI
{
public class PartyInfo : MonoBehaviour
{
    public Text playerNameText;
    public List<PartyInfoFace> _faceList ;

    // in-battle icon and frame
    public GameObject inBattleIcon ;
    public GameObject inBattleFrame ;

    public BattlePartyVO battlePartyVO { get ; private set ; }

    public void Initialize(BattlePartyVO a_battlePartyVO )
    {
        battlePartyVO = a_battlePartyVO ;

        var partyInfoFaceList = new List<GameObject>();

        // GetComponentsInChildren without includeInactive returns only active objects, so each
        // "Face" child must be active at this point; each one is hidden until a unit is bound to
        // it.
        foreach( var child in GetComponentsInChildren<Transform>( ) )
        {
            if( child.gameObject.name == "Face" )
            {
                partyInfoFaceList.Add( child.gameObject ) ;
                child.gameObject.SetActive( false ) ;
            }
        }

        for( int i = 0 ; i < battlePartyVO.unitVOs .Count ; i++ )
        {
            var unitVO = battlePartyVO.unitVOs[ i ];

            // Unit i needs both a Face GameObject and a PartyInfoFace at index i; e.g. 5 units
            // with 4 faces leave the fifth unit without a display.
            if( i > partyInfoFaceList.Count - 1 )
                continue;

            if( _faceList == null )
                continue;

            if( i > _faceList.Count - 1 )
                continue;

            var partyInfoFace = _faceList[ i ];

            if( partyInfoFace == null )
                continue;

            // initialise each party information face .
            partyInfoFace.Init( partyInfoFaceList[ i ], this, unitVO );
            partyInfoFaceList[ i ].SetActive( true ) ;
        }

        playerNameText.text = a_battlePartyVO.player_name ;

        // own party gets a different name colour .
        if( battlePartyVO.player_id == BattlePartyVO.FindMyParty().player_id )
            playerNameText.color = Utils.ConvertHexToColor( 4293525759 ) ; // FFEA00FF
        
        // Stored so that UpdatePartyInfo can detect a later change.
        bInBattle = battlePartyVO.InBattle();
        ChangePartyInfoFrameColor( bInBattle );
    }

    bool bInBattle = false ;

    public void UpdatePartyInfo()
    {
        // when the party enters or leaves a battle, update the frame .
        if( bInBattle != battlePartyVO.InBattle() )
        {
            // The two values differ here, so !bInBattle is the new state;
            // ChangePartyInfoFrameColor stores it back in bInBattle.
            ChangePartyInfoFrameColor( !bInBattle );
        }
    }

    void ChangePartyInfoFrameColor( bool in_battle )
    {
        var _image = GetComponent<Image>();

        // parties other than the own party change colour .
        if( battlePartyVO.player_id != BattlePartyVO.FindMyParty().player_id )
        {
            // Only other parties' frame colour follows the battle state; for the own party, only
            // the icon and frame objects are toggled.
            if( in_battle )
                _image.color = Utils.ConvertHexToColor( 3162068991 ) ;   // BC7957FF
            else
                _image.color = Utils.ConvertHexToColor( 3049571583 ) ;   // B5C4C4FF
        }

        // icon showing that the party is in battle .
        if(in_battle)
        {
            inBattleIcon.SetActive( true );
            inBattleFrame.SetActive( true );
        }
        else
        {
            inBattleIcon.SetActive( false );
            inBattleFrame.SetActive( false );
        }

        bInBattle = in_battle;
    }

    void OnDestroy()
    {
        battlePartyVO = null;
    }
}
}
