/*
 * Keeps battle assets in one dictionary keyed by asset-bundle path, and loads whatever the current
 * battle needs that the dictionary does not yet hold. LoadAssetBundle goes through the current
 * battle's parties, units, abilities and enemies, plus the given BattleEffects, and builds a set
 * of bundle paths. It starts a coroutine on App.Instance that loads those paths in groups into the
 * same dictionary, then calls the finish callback. GetAsset reads the results afterwards, while
 * SetAsset and Clear write to the dictionary directly. During a load a modal is shown and the
 * target frame rate goes to 60, then drops to 30 when loading completes.
 */
using UnityEngine;
using Jalriren.Core;
using System.Collections;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Jalriren.Core.AssetBundle;
using Jalriren.VO;
using UniRx;
using Jalriren.SceneController;

namespace Jalriren.Battle
{
    public class BattleAssets
    {
        #region existing
        static BattleAssets _instance;

        /// <summary>
        /// Creates the instance on first access. The constructor is public, so any other instance
        /// made directly gets its own separate dictionary.
        /// </summary>
        public static BattleAssets Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BattleAssets();
                }
                return _instance;
            }
        }
        #endregion
        /// <summary>
        /// After this, the next LoadAssetBundle call requests every needed path again, because each
        /// cache check relies on this dictionary.
        /// </summary>
        public void Clear()
        {
            Debug.unityLogger.LogWarning("BattleAsset", "Clear");
            loadedAssets.Clear();
        }

        /// <summary>
        /// Keys are full paths such as AssetBundlePaths.char_chip_path plus an image name. The same
        /// keys are passed to the downloader, which fills in the values.
        /// </summary>
        Dictionary<string, Object> loadedAssets = new Dictionary<string, Object>();
        public BattleAssets()
        {
        }

        public void SetAsset(string assetName, Object asset)
        {
            // Overwrites any entry already stored under the same name.
            loadedAssets[assetName] = asset;
        }

        /// <summary>
        /// Returns null both when the key is missing and when the stored object is not a T, because
        /// of the as cast.
        /// </summary>
        public T GetAsset<T>(string assetName) where T : Object
        {
            Object asset = null;
            if (loadedAssets.TryGetValue(assetName, out asset))
            {
                return asset as T;
            }
            return null;
        }

        public void LoadAssetBundle(BattleEffects effects, System.Action onFinish)
        {
            // A set, so shared assets collapse to one request: two units with the same image_name
            // add a single chip path.
            HashSet<string> temp = new HashSet<string>();

            if (!loadedAssets.ContainsKey(GetBattleFieldName()))
            {
                temp.Add(GetBattleFieldName());
            }

            // unit
            HashSet<string> imageNames = new HashSet<string>();
            // Images for units in the first-order party also need a battle face and its mask, on
            // top of the chip that every unit image gets.
            HashSet<string> firstOrderImageNames = new HashSet<string>();
            HashSet<string> effectNameHashSet = new HashSet<string>();
            foreach (var party in App.core.currentBattleVO.battle_partyVOs)
            {
                foreach (var unit in party.unitVOs)
                {
                    imageNames.Add(unit.image_name);
                    if (unit.effects != null)
                    {
                        unit.effects.ForEach((effect) =>
                        {
                            effectNameHashSet.Add(effect);
                        });
                    }
                    if (unit.in_first_order_party)
                    {
                        firstOrderImageNames.Add(unit.image_name);
                    }
                    foreach (var ability in unit.active_abilities ?? new List<ActiveAbilityVO>())
                    {
                        // A switch code above zero names another appearance to load. It is looked
                        // up among the shikihime master codes, and if absent it is treated as an
                        // NPC code; codes of zero or below add nothing.
                        int code = ability.master.switch_shikihime_code;
                        if (code > 0)
                        {
                            // Scans the whole shikihime master list once for each qualifying
                            // ability.
                            bool isShikigamiCode = MasterVO.Instance.ShikihimeMasterVOs.Select(a => a.code).Contains(code);
                            string imageName = isShikigamiCode ? UnitVO.GetImageNameFromAppearanceCode(code) : NpcMasterVO.GetImageNameFromNpcCode(code);
                            if (unit.in_first_order_party)
                            {
                                firstOrderImageNames.Add(imageName);
                            }
                            imageNames.Add(imageName);
                        }
                    }
                }

                // set favorite_face
                if (party.favorite_appearance_code != 0)
                {
                    // These face and mask paths are added without checking loadedAssets.
                    var image_name = UnitVO.GetImageNameFromAppearanceCode(party.favorite_appearance_code);
                    temp.Add(AssetBundlePaths.face_icon_path + image_name);
                    temp.Add(AssetBundlePaths.face_icon_mask_path + image_name);
                }
            }
            foreach (var imageName in imageNames)
            {
                if (!loadedAssets.ContainsKey(AssetBundlePaths.char_chip_path + imageName))
                {
                    temp.Add(AssetBundlePaths.char_chip_path + imageName);
                }
            }
            foreach (var imageName in firstOrderImageNames)
            {
                // set sprite
                if (!loadedAssets.ContainsKey(AssetBundlePaths.battle_face_path + imageName))
                {
                    temp.Add(AssetBundlePaths.battle_face_path + imageName);
                }

                if (!loadedAssets.ContainsKey(AssetBundlePaths.battle_face_mask_path + imageName))
                {
                    temp.Add(AssetBundlePaths.battle_face_mask_path + imageName);
                }
            }

            // enemy_chip_path
            HashSet<string> monster_img_names = new HashSet<string>();
            HashSet<string> boss_monster_img_names = new HashSet<string>();
            foreach (var enemy_unit in App.core.currentBattleVO.enemy_unitVOs)
            {
                // Only the file name of chip_path is kept, so "dir/foo.png" becomes "foo" before a
                // path prefix is added.
                var image_name = Path.GetFileNameWithoutExtension(enemy_unit.chip_path);
                // Size "l" marks a boss, which gets a boss chip instead of an enemy chip; both
                // kinds get a small icon.
                if (enemy_unit.size == "l")
                {
                    boss_monster_img_names.Add(image_name);
                }
                else
                {
                    monster_img_names.Add(image_name);
                }
                enemy_unit.effects.ForEach((effect) =>
                {
                    effectNameHashSet.Add(effect);
                });
            }
            // If the same image is both a small and a boss monster, its small icon path is added
            // only once because temp is a set.
            foreach (var img_name in monster_img_names)
            {
                if (!loadedAssets.ContainsKey(AssetBundlePaths.monster_small_icon_path + img_name))
                {
                    temp.Add(AssetBundlePaths.monster_small_icon_path + img_name);
                }
                if (!loadedAssets.ContainsKey(AssetBundlePaths.enemy_chip_path + img_name))
                {
                    temp.Add(AssetBundlePaths.enemy_chip_path + img_name);
                }
            }

            foreach (var boss_img_name in boss_monster_img_names)
            {
                if (!loadedAssets.ContainsKey(AssetBundlePaths.monster_small_icon_path + boss_img_name))
                {
                    temp.Add(AssetBundlePaths.monster_small_icon_path + boss_img_name);
                }
                if (!loadedAssets.ContainsKey(AssetBundlePaths.boss_chip_path + boss_img_name))
                {
                    temp.Add(AssetBundlePaths.boss_chip_path + boss_img_name);
                }
            }

            // effect
            foreach (var i in effectNameHashSet)
            {
                if (!loadedAssets.ContainsKey(AssetBundlePaths.effect_chip_path + i))
                {
                    temp.Add(AssetBundlePaths.effect_chip_path + i);
                }
            }
            // Effect names supplied by the caller's BattleEffects are merged with the unit and
            // enemy effects collected above.
            foreach (var i in effects.effectNames)
            {
                if (!loadedAssets.ContainsKey(AssetBundlePaths.effect_chip_path + i))
                {
                    temp.Add(AssetBundlePaths.effect_chip_path + i);
                }
            }

            foreach (var party in App.core.currentBattleVO.battle_partyVOs)
            {
                foreach (var unit in party.unitVOs)
                {
                    if (unit.active_abilities != null)
                    {
                        foreach (var ability in unit.active_abilities)
                        {
                            if (!loadedAssets.ContainsKey(ability.icon_image_path))
                            {
                                temp.Add(ability.icon_image_path);
                            }
                            // A switch destination above zero also needs the icon of the ability
                            // it switches to. The dictionary indexer throws KeyNotFoundException
                            // if that code has no master entry.
                            if (ability.master.switch_destination_code > 0)
                            {
                                var abilityName = MasterVO.Instance.ActiveAbilityMasterDic[ability.master.switch_destination_code].icon_image_path;
                                if (!loadedAssets.ContainsKey(abilityName))
                                {
                                    temp.Add(abilityName);
                                }
                            }

                        }
                    }
                }
            }
            imageNames.Clear();
            firstOrderImageNames.Clear();
            effectNameHashSet.Clear();
            monster_img_names.Clear();
            boss_monster_img_names.Clear();

            Debug.unityLogger.LogWarning("BattleAssets", $"Count:{temp.Count}");
            // When nothing is missing and a callback exists, the callback runs synchronously with
            // no modal or coroutine. With an empty list but a null callback, execution falls
            // through and the coroutine still runs, showing and hiding the modal.
            if (temp.Count == 0 && onFinish != null)
            {
                onFinish();
                return;
            }

            float startTime = Time.realtimeSinceStartup;
            // Raised only for the length of the load and set to 30 in the completion lambda below.
            Application.targetFrameRate = 60;
            App.Instance.StartCoroutine(LoadAssetBundlesAsync(temp.ToList(), loadedAssets, () =>
            {
                Application.targetFrameRate = 30;
                if (onFinish != null)
                {
                    onFinish.Invoke();

                    // The load time is logged only when onFinish is non-null, and only after it
                    // has returned.
                    Debug.unityLogger.LogWarning("BattleAssets", $"Load time:{Time.realtimeSinceStartup - startTime}");
                }
            }));
        }

        /// <summary>
        /// The path list is split into groups by DivideAssetNameList, and each group is awaited in
        /// order before the next starts. Loaded objects go straight into outAssets, which is the
        /// shared cache passed in.
        /// </summary>
        IEnumerator LoadAssetBundlesAsync(List<string> assetBundleNameList, Dictionary<string, Object> outAssets, System.Action callback)
        {
            SceneLoader.Instance.ShowHTTPConnectionModal("now Loading", true, null);

            List<List<string>> assetNames = AssetDownloader.DivideAssetNameList(assetBundleNameList);

            foreach (List<string> nameList in assetNames)
            {
                yield return AssetDownloader.LoadAssetBundlesAsyncInternal(nameList, outAssets);
            }

            // The callback runs while the modal is still visible; the modal is hidden only after
            // the callback returns.
            if (callback != null)
            {
                callback();
            }

            SceneLoader.Instance.HideHTTPConnectionModal(false);
            yield break;
        }

        /// <summary>
        /// Combines the 2D battle-field prefix with the current battle's image_name.
        /// LoadAssetBundle uses the same string as its cache key, so callers can pass it to
        /// GetAsset.
        /// </summary>
        public string GetBattleFieldName()
        {
            return AssetBundlePaths.battle_field_2d_path + App.core.currentBattleVO.image_name;
        }
    }
}
