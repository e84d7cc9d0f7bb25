/*
 * Writes a player's profile icon, name, title, rank, display ID and guild name into whichever
 * matching child objects exist. Each target is found by child name the first time its property is
 * read, then cached in a backing field. SetData checks every target for null, so one component
 * works on layouts that contain only some of these children.
 */
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
    public class PlayerInfoAssignment : MonoBehaviour
    {
        private ProfileFaceIcon _profileIcon;
        /// <summary>
        /// A failed lookup leaves the field null, so the search repeats on every read until such a
        /// child exists.
        /// </summary>
        private ProfileFaceIcon profileIcon
        {
            get
            {
                if (_profileIcon == null)
                {
                    GameObject go = transform.FindDeep("ProfileFaceIcon");
                    if (go != null)
                    {
                        _profileIcon = go.GetComponent<ProfileFaceIcon>();
                    }
                }
                return _profileIcon;
            }
        }

        private Text _rankText;
        private Text rankText
        {
            get
            {
                if (_rankText == null)
                {
                    GameObject go = transform.FindDeep("RankText");
                    if (go != null)
                    {
                        _rankText = go.GetComponent<Text>();
                    }
                }
                return _rankText;
            }
        }

        private Text _nameText;
        private Text nameText
        {
            get
            {
                if (_nameText == null)
                {
                    GameObject go = transform.FindDeep("PlayerNameText");
                    if (go != null)
                    {
                        _nameText = go.GetComponent<Text>();
                    }
                }
                return _nameText;
            }
        }

        private Text _titleText;
        private Text titleText
        {
            get
            {
                if (_titleText == null)
                {
                    GameObject go = transform.FindDeep("PlayerTitleText");
                    if (go != null)
                    {
                        _titleText = go.GetComponent<Text>();
                    }
                }
                return _titleText;
            }
        }

        private Text _displayIdText;
        private Text displayIdText
        {
            get
            {
                if (_displayIdText == null)
                {
                    GameObject go = transform.FindDeep("DisplayIdText");
                    if (go != null)
                    {
                        _displayIdText = go.GetComponent<Text>();
                    }
                }
                return _displayIdText;
            }
        }

        private Text _guildNameText;
        private Text guildNameText
        {
            get
            {
                if (_guildNameText == null)
                {
                    GameObject go = transform.FindDeep("GuildNameText");
                    if (go != null)
                    {
                        _guildNameText = go.GetComponent<Text>();
                    }
                }
                return _guildNameText;
            }
        }

        /// <summary>
        /// Each field is filled on its own, and a missing child only skips that field.
        /// </summary>
        public void SetData(PlayerVOBase playerVO)
        {
            if (profileIcon != null)
            {
                profileIcon.SetUnitFaceIcon(playerVO.favorite_appearance_code);
            }
            if (nameText != null)
            {
                nameText.text = playerVO.name;
            }
            if (titleText != null)
            {
                // The title shows only when setting_title_code has a row in the title master.
                // Otherwise the text object is hidden, so a title from an earlier call does not
                // stay visible.
                if (MasterVO.Instance.TitleMasterDic.ContainsKey(playerVO.setting_title_code))
                {
                    titleText.text = MasterVO.Instance.TitleMasterDic[playerVO.setting_title_code].name;
                    titleText.gameObject.SetActive(true);
                }
                else
                {
                    titleText.gameObject.SetActive(false);
                }
            }
            if (rankText != null)
            {
                // For example, rank 12 gives "RANK：12" with a full-width colon.
                rankText.text = "RANK：" + playerVO.rank.ToString();
            }
            if (displayIdText != null)
            {
                displayIdText.text = "ID：" + playerVO.display_id;
            }
            if (guildNameText != null)
            {
                // The fixed prefix is always written, so an empty guild_name still leaves the
                // prefix visible.
                guildNameText.text = "同盟：" + playerVO.guild_name;
            }
        }
    }
}
