/*
 * Wraps one named battle effect loaded from the battle asset bundle. Initialize builds the asset
 * path from the effect chip folder and the name, takes the MovieClipAsset from the loaded prefab,
 * and derives the sound effect name by prefixing se_.
 */
using System;
using Jalriren.Core.AssetBundle;
using Jalriren.SwfMovieClip;
using Jalriren.Util;
using UnityEngine;

namespace Jalriren.Battle
{
    public class BattleEffect
    {
        public BattleEffect(string a_name)
        {
            this.Initialize(a_name);
        }

        public void Clear()
        {
            // Releases the references; Initialize can be called again afterwards to reload.
            this.asset = null;
            this.effectName = null;
            this.se = null;
        }

        /// <summary>
        /// エフェクト名
        /// </summary>
        public string effectName { get; private set; }

        /// <summary>
        /// MovieClipAsset.
        /// </summary>
        public MovieClipAsset asset { get; private set; }

        /// <summary>
        /// SE
        /// </summary>
        public string se { get; private set; }

        public void Initialize(string a_name)
        {
            // An empty name throws before any asset lookup.
            if (a_name.Length <= 0)
            {
                throw new System.ArgumentNullException(a_name);
            }

            var assetPath = AssetBundlePaths.effect_chip_path + a_name;
            var go = BattleAssets.Instance.GetAsset<GameObject>(assetPath);
            // If the prefab is missing, only an error is logged and all three properties stay
            // null, so BattleEffects.Find never matches this entry by name.
            if (go != null)
            {
                this.asset = go.GetComponent<MovieClipAsset>();
                this.se = "se_" + a_name;
                this.effectName = a_name;
            }
            else
            {
                Utils.LogError("Battle effect prefab is not found!: " + assetPath, false);
            }
        }
    }
}
