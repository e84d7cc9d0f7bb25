// Stand-in of the game's asset-bundle server. AssetBundleManager downloads
// {asset_bundle_server}{platform}/{bundle name} (the manifest is the bundle named after the platform)
// and AssetBundleSizer reads {asset_bundle_server}{platform}/size.csv. Every bundle is answered with
// the same small blank body: the engine stand-in turns any bundle into blank placeholder assets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
    class Assets
    {
        public const string PATH = "/asset_bundles/";
        public const string SIZE_FILE = "size.csv";

        /// <summary>The body of every bundle: a bundle signature and nothing in it.</summary>
        static readonly byte[] _placeholder = Encoding.ASCII.GetBytes("UnityFS\0\0\0\0\0\0\0\0\0");

        readonly StandInServer _server;

        public Assets(StandInServer server)
        {
            _server = server;
        }

        public async Task Handle(HttpContext context)
        {
            var path = context.Request.Path.Value.Substring(PATH.Length);
            var slash = path.IndexOf('/');
            var name = slash < 0 ? string.Empty : path.Substring(slash + 1);
            if (!HttpMethods.IsGet(context.Request.Method) || slash <= 0 || name.Length == 0)
            {
                _server.WriteLog(context.Request.Method + " " + context.Request.Path + " -> 404");
                context.Response.StatusCode = 404;
                return;
            }
            _server.WriteLog("GET " + context.Request.Path);
            if (name == SIZE_FILE)
            {
                context.Response.ContentType = "text/csv; charset=utf-8";
                await context.Response.WriteAsync(SizeCsv());
                return;
            }
            context.Response.ContentType = "application/octet-stream";
            await context.Response.Body.WriteAsync(_placeholder, 0, _placeholder.Length);
        }

        /// <summary>
        /// "name,size" for each bundle the masters name (character chips, faces and icons, NPC faces,
        /// system voices, item and garden-object icons, enemy chips and icons, the masters bundle)
        /// and those server.json lists; no blank line.
        /// </summary>
        string SizeCsv()
        {
            var names = new SortedSet<string>(StringComparer.Ordinal);
            GameState state = _server.State;
            lock (state.Sync)
            {
                names.Add("masters/masters");
                foreach (JsonObject row in state.MasterList("shikihime_masters"))
                {
                    // ShikihimeMasterVO.chip_path, and UnitVO's paths from GetImageNameFromAppearanceCode
                    names.Add("gameobject/char_chip/c_0_" + (int)row["appearance_code"] + "_0001");
                    foreach (var code in new[] { (int)row["code"], (int)row["appearance_code"] })
                    {
                        var image = string.Format("c_0_{0:D3}_0001", code);
                        names.Add("gameobject/char_chip/" + image);
                        names.Add("gameobject/face_scene/" + image);
                        names.Add("texture2d/face_icon/" + image);
                        names.Add("texture2d/face_icon_mask/" + image);
                    }
                }
                foreach (JsonObject row in state.MasterList("npc_masters"))
                {
                    // NpcMasterVO.FaceScenePath(emotion) for the emotions the home uses
                    for (int emotion = 1; emotion <= 2; emotion++)
                    {
                        names.Add(string.Format("gameobject/face_scene/c_1_{0:D3}_{1:D4}", (int)row["code"], emotion));
                    }
                }
                foreach (JsonObject row in state.MasterList("voice_masters"))
                {
                    names.Add("gameobject/voice/system/" + (string)row["file_name"]);
                }
                foreach (JsonObject row in state.MasterList("item_masters"))
                {
                    var image = (string)row["image_name"];
                    if (string.IsNullOrEmpty(image)) continue;
                    switch ((int)row["kind"])
                    {
                        case 7: names.Add("texture2d/garden_object/" + image); break;
                        case 1: names.Add("texture2d/keyring_icon/" + image); break;
                        default: names.Add("texture2d/item_icon/" + image); break;
                    }
                }
                foreach (JsonObject row in state.MasterList("enemy_unit_masters"))
                {
                    var graphic = (string)row["graphic"];
                    if (string.IsNullOrEmpty(graphic)) continue;
                    names.Add(((string)row["size"] == "l" ? "gameobject/boss_chip/" : "gameobject/enemy_chip/") + graphic);
                    names.Add("texture2d/monster_small_icon/" + graphic);
                }
                if (state.Settings["asset_bundles"] is JsonArray extra)
                {
                    foreach (var name in extra) names.Add((string)name);
                }
            }
            return string.Join("\n", names.Select(n => n + "," + _placeholder.Length)) + "\n";
        }
    }
}
