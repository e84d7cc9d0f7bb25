/*
 * One line of a story script: speaker, position, expression, sounds, background and message text,
 * plus an optional slash command. ExtractCommand splits a leading "/command options" line off the
 * message into command and command_option, and ReplacePlayerName substitutes the player's name for
 * the "(player)" placeholder. The path properties turn asset names into asset bundle paths and
 * return an empty string when no asset is set, while goto_label and effect_name expose the first
 * option of those two commands.
 */
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using Jalriren.Util;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jalriren.VO 
{
	public class SceneVO
	{
        public const string COMMAND_EFFECT = "effect";
        public const string COMMAND_INPUT = "input";
        public const string COMMAND_CASE = "case";
        public const string COMMAND_GOTO = "goto";
        public const string COMMAND_SLEEP = "sleep";

        public enum SYMBOL_KIND
        {
            SINGLE_EXCLAMATION = 1,
            DOUBLE_EXCLAMATION = 2,
            TRIPLE_EXCLAMATION = 3,
            SURPRISED = 4,
            LAUGH = 5,
            PERCEIVE = 6,
            SWEAT = 7,
            SIGH = 8,
            RAGE = 9,
            ANGER = 10,
            BAD_CONDITION = 11,
            HAPPY = 12,
            GLITTER = 13,
            HEART = 14,
            FLOWER = 15,
            SHOCK = 16,
            THINKING = 17,
            IMPATIENCE = 18,
            QUESTION = 19,
            SLEEP = 20
        }

        public const int POSITION_KIND_L = 1;
        public const int POSITION_KIND_C = 2;
        public const int POSITION_KIND_R = 3;
        public const int INVERSE_KIND_NONE = 0;
        public const int INVERSE_KIND_ON = 1;
        public const int INVERSE_KIND_OFF = 2;
        public const int EFFECT_TYPE_SHAKE = 1;
        public const int SERIF_PANEL_TYPE_DEFAULT = 0;
        public const int SERIF_PANEL_SURPRISE = 1;
        public const int SERIF_PANEL_NARRATION = 2;
        public const int SERIF_FONT_SMALL = 0;
        public const int SERIF_FONT_MEDIUM = 1;
        public const int SERIF_FONT_BIG = 2;
        public const int SERIF_SIZE_SMALL = 23;
        public const int SERIF_SIZE_MEDIUM = 33;
        public const int SERIF_SIZE_BIG = 80;

        public int id;
        public int story_master_code;
        public int position_kind;
        public int emotion_kind;
        public int inverse_kind;
        public int symbol_kind;
        public string bgm_name;
        public string background_name;
        public string label;
        public string name;
        public string se_name;
        public string command;
        public int effect_type;
        public string message;
        public int font_size;
        public int serif_panel_type;
        public string face_scene_asset_bundle_path;
        public string face_scene_2d_asset_bundle_path;
        /// <summary>
        /// Stays -1 unless a value is assigned.
        /// </summary>
        public int speaker_kind = -1;

        /// <summary>
        /// Starts empty and is replaced by ExtractCommand when the message carries a command.
        /// </summary>
        public List<string> command_option = new List<string>();

        public string background_asset_bundle_path {
            get {
                // A null name and the value "1" both yield an empty path.
                if (background_name == null || background_name == "1") return string.Empty;
                return AssetBundlePaths.battle_field_2d_path + background_name;
            }
        }

        public string se_asset_bundle_path {
            get {
                if (se_name == null) return string.Empty;
                return AssetBundlePaths.se_path + se_name;
            }
        }

        public string symbol_asset_bundle_path
        {
            get {
                if (symbol_kind == 0) return string.Empty;
                // For symbol_kind 4 this gives story_symbol_path + "effect4", reusing the
                // COMMAND_EFFECT text as the file prefix.
                return AssetBundlePaths.story_symbol_path + COMMAND_EFFECT + symbol_kind;
            }
        }

        public string goto_label {
            get
            {
                // Relies on the command having at least one option; an empty command_option throws
                // here.
                if(command == COMMAND_GOTO) return command_option[0];
                else return null;
            }
        }

        public string effect_name {
            get {
                if (command == COMMAND_EFFECT) return command_option[0];
                else return null;
            }
        }

        /// <summary>
        /// Does nothing when the player name is empty, leaving "(player)" in the text.
        /// </summary>
        public void ReplacePlayerName() {
            if (string.IsNullOrEmpty(App.core.playerVO.name)) return;

            if (name != null) name = name.Replace("(player)", App.core.playerVO.name);
            if (message != null) message = message.Replace("(player)", App.core.playerVO.name);
        }

        public void ExtractCommand() {
            // Only messages whose first character is '/' carry a command; other messages leave
            // command and command_option as they are.
            if (!string.IsNullOrEmpty(message) && message[0] == '/') {
                var commandLine = message.Split(new[] { '\n' })[0];
                List<string> values = commandLine.Split(new[] { ' ' }).ToList();
                command = values[0].Replace("/", string.Empty);
                // For "/goto end", command becomes "goto" and command_option ["end"].
                command_option = values.GetRange(1, values.Count - 1);
                // The line is removed with its newline first and then bare, so a command that is
                // the whole message also leaves an empty message.
                message = message.Replace(commandLine + "\n", string.Empty).Replace(commandLine, string.Empty);

                // For case, every remaining line becomes an option: "/case\nYes\nNo" gives options
                // ["Yes", "No"] and an empty message.
                if (command == COMMAND_CASE) {
                    command_option.AddRange(message.Split(new[] { '\n' }));
                    message = string.Empty;
                }
            }
        }
	}
}
