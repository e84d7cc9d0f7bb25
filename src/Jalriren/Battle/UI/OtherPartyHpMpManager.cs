using System.Collections.Generic;
using System.Linq;

using Jalriren.Battle.Unit;
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using Jalriren.VO;

using UnityEngine;
using UnityEngine.UI;

using Color = UnityEngine.Color;

// Shows the HP / MP summary of other players' parties
namespace Jalriren.Battle.UI
{
/// <summary>
/// Shows up to two other players' party summaries. The right side uses _otherParty1GO and the left
/// side uses _otherParty2GO.
/// </summary>
public class OtherPartyHpMpManager : MonoBehaviour
{
    [ SerializeField ] private GameObject _otherParty1GO ;
    [ SerializeField ] private GameObject _otherParty2GO ;

    private Dictionary<int , GameObject> _playeridToGameObjectDic = new Dictionary<int , GameObject> ( ) ;

    // sets up the display of another party in the battle
    public void InitOtherPartyInfo( bool right , List<PlayerBattleUnitInfo> infoList , int playerId , string playerName , int playerRank , int favoriteAppearanceCode , bool ghost , string playerSenID = null )
    {
        GameObject go = null ;

        if ( right == true )
        {
            go = _otherParty1GO ;
        }
        else
        {
            go = _otherParty2GO ;
        }

        go .SetActive ( true ) ;

        // A player id keeps the object it was first mapped to. A repeat call with the other side
        // activates that side but updates the first one.
        if ( _playeridToGameObjectDic .Keys .Contains ( playerId ) == false )
        {
            _playeridToGameObjectDic .Add ( playerId , go ) ;
        }

        go.FindDeep ( "RankText" , true ).GetComponent<Text>().text = "Rank" + playerRank ;
        go.FindDeep ( "NameText" , true ).GetComponent<Text>().text = playerName ;

        go.FindDeep ( "Ghost" , true ) .SetActive ( ghost ) ;

        UpdateOtherPartyInfo ( infoList , playerId , favoriteAppearanceCode ) ;
    }

    // sums HP and MP of the party's units and updates the gauges and the favourite unit icon
    void UpdateOtherPartyInfo ( List<PlayerBattleUnitInfo> infoList , int playerId , int favoriteAppearanceCode )
    {
        // Only players registered by InitOtherPartyInfo are updated.
        if ( _playeridToGameObjectDic .Keys .Contains ( playerId ) == false )
        {
            return ;
        }
        GameObject go = _playeridToGameObjectDic [ playerId ] ;

        // This is the party-wide ratio, not an average of per-unit ratios. For example, 50/100 and
        // 100/100 give 150/200 = 0.75. An empty list or zero max gives NaN.
        var hpPer = ( float )infoList.Sum( vo => vo.real_hp ) / ( float )infoList.Sum( vo => vo.max_hp ) ;
        var mpPer = ( float )infoList.Sum( vo => vo.real_mp ) / ( float )infoList.Sum( vo => vo.max_mp ) ;

        // HP and MP as 0.0f-1.0f.
        go.FindDeep ( "HpGauge" , true ).FindDeep ( "Image" , true ).GetComponent<Image>().fillAmount = hpPer ;
        go.FindDeep ( "MpGauge" , true ).FindDeep ( "Image" , true ).GetComponent<Image>().fillAmount = mpPer ;
        
		var icon = go.FindDeep( "FavoriteUnitFaceIcon" , true ) .FindDeep ( "UnitIcon" , true ).GetComponent<RawImage>( ) ;
        // The favourite icon and its masked material are built only once, while the icon has no
        // texture. A later favourite code does not replace it.
        if(icon .texture == null)
        {
            string image_name = UnitVO .GetImageNameFromAppearanceCode ( favoriteAppearanceCode ) ;
            var texture = BattleAssets .Instance .GetAsset<Texture2D> (  AssetBundlePaths .face_icon_path + image_name ) ;
            var mask_texture = BattleAssets .Instance .GetAsset<Texture2D> (  AssetBundlePaths .face_icon_mask_path + image_name ) ;

            string shaderName = "UI/GradiateMask" ;

            var shader = Shader.Find ( shaderName ) ;

                //create a new material using the shader   
            var mat = new Material ( shader ) ;

                //apply the mask texture to the material (it will mask out the shape in the shader)   
            mat.SetTexture ( "_MaskTex" , mask_texture ) ;

            icon .texture = texture ;
                //Apply the material to the Image that you want   
            icon .material = mat ;
        }
    }

	// Click Other Player .
    public void OtherPlayerPointerClick( bool isDisp )
    {
        // Alpha hides both panels without deactivating them, so the player mapping stays valid.
        _otherParty1GO.GetComponent<CanvasGroup>( ).alpha = isDisp == false ? 0 : 1 ;
        _otherParty2GO.GetComponent<CanvasGroup>( ).alpha = isDisp == false ? 0 : 1 ;
    }

    public void Dispose()
    {
        // The mapping is cleared, so later updates for a player are ignored until
        // InitOtherPartyInfo runs again.
        _playeridToGameObjectDic.Clear();
        _otherParty1GO.SetActive(false);
        _otherParty2GO.SetActive(false);
    }
}
}
