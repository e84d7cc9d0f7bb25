/*
 * Splits asset bundle name lists into fixed-size batches and loads a batch as a coroutine,
 * starting every request before waiting on any of them so the downloads overlap. Results go into a
 * dictionary owned by the caller and keyed by bundle name, which also marks names that are already
 * loaded so they are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Jalriren.Core.AssetBundle;
using Jalriren.Util;

namespace Jalriren.SceneController
{
    /// <summary>
    /// シーンや戦闘で使うアセットバンドルを何個かずつまとめて読み込む。
    /// </summary>
    public static class AssetDownloader
    {
        /// <summary>
        /// 一度に並行してダウンロードする数
        /// </summary>
        private const int DIVIDE_NUM = 10;

        /// <summary>
        /// 順番はそのままで DIVIDE_NUM 個ずつに分ける。例 25 個なら 10、10、5 個。
        /// </summary>
        public static List<List<string>> DivideAssetNameList(List<string> assetBundleNames)
        {
            var divided = new List<List<string>>();
            // Empty input gives an empty list; the last batch holds the remainder.
            for (var i = 0; i < assetBundleNames.Count; i += DIVIDE_NUM)
            {
                divided.Add(assetBundleNames.Skip(i).Take(DIVIDE_NUM).ToList());
            }
            return divided;
        }

        /// <summary>
        /// assetBundleNames を並行して読み込み、すべて終わるまで待つ。アセットは
        /// outAssets[バンドル名] に入れる（読めなかったものは null）。すでに入っている名前は読まない。
        /// </summary>
        public static IEnumerator LoadAssetBundlesAsyncInternal(List<string> assetBundleNames, Dictionary<string, Object> outAssets)
        {
            var operations = new Dictionary<string, AssetBundleLoadAssetOperation>();
            foreach (var name in assetBundleNames)
            {
                // Checking operations as well covers duplicate names in the input, which would
                // otherwise make Dictionary.Add throw.
                if (outAssets.ContainsKey(name) || operations.ContainsKey(name))
                {
                    continue;
                }
                operations.Add(name, AssetBundleManager.LoadAssetAsync(name,
                    AssetBundleManager.GetAssetName(name), 0, AssetBundleManager.GetAssetType(name)));
            }

            foreach (var pair in operations)
            {
                // Waiting on one operation at a time still lets the others progress, since every
                // request was started in the loop above.
                yield return pair.Value;
                if (pair.Value.IsError())
                {
                    Utils.LogError("[AssetDownloader] failed to load asset bundle: " + pair.Key);
                }
                // The entry is written even after an error, so later calls treat the name as done
                // and do not request it again.
                outAssets[pair.Key] = pair.Value.GetAsset();
            }
        }
    }
}
