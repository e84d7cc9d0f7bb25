/*
 * Loads bingo cards and their reward items from the server and maps the JSON into BingoVO,
 * BingoCellVO and BingoResultItemVO objects. Each timestamp field is parsed separately from the
 * generic json2vo mapping. Placeholder cards can also be built locally from codes alone, with each
 * card's cell codes laid out on a 3 by 3 grid taken from its master data. Both load calls use the
 * same endpoint; LoadRewards adds a bingo_code query and keeps only the reward list and badge
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using LitJson;

namespace Jalriren.Proxy
{
    public class BingoProxy : BaseProxy
    {
        public BingoProxy(){}

        public void LoadBingos(Action<List<BingoVO>, List<BingoResultItemVO>, bool> callback)
        {
            // The callback is required; it receives the cards, the reward items and the
            // next_bingo_badge flag together.
            loader.GetJSON("/api/bingos.json", null, (json) =>
            {
                var bingoVOs = BuildBingoVOs(json["bingos"]);
                var rewardVOs = BuildBingoResultItemVOs(json["reward_items"]);
                var next_bingo_badge = (bool)json["next_bingo_badge"];
                callback(bingoVOs, rewardVOs, next_bingo_badge);
            });
        }

        public void LoadRewards(int bingoCode, Action<List<BingoResultItemVO>, bool> callback)
        {
            var data = new Dictionary<string, string>();
            // The code goes out as a string query parameter; any cards in the reply are ignored.
            data["bingo_code"] = bingoCode.ToString();
            loader.GetJSON("/api/bingos.json", data, (json) =>
            {
                var rewardVOs = BuildBingoResultItemVOs(json["reward_items"]);
                var next_bingo_badge = (bool) json["next_bingo_badge"];
                callback(rewardVOs, next_bingo_badge);
            });
        }

        public List<BingoResultItemVO> BuildBingoResultItemVOs(JsonData json)
        {
            var list = new List<BingoResultItemVO>();
            for (var i = 0; i < json.Count; i++)
            {
                // Null entries are skipped, so the list can be shorter than the JSON array.
                if (json[i] != null)
                {
                    var bingoResultItemVO = new BingoResultItemVO();
                    json2vo(bingoResultItemVO, json[i]);
                    list.Add(bingoResultItemVO);
                }
            }
            return list;
        }

        public List<BingoVO> BuildBingoVOs(JsonData json)
        {
            var list = new List<BingoVO>();
            for (var i = 0; i < json.Count; i++)
            {
                var vo = BuildBingoVO(json[i]);
                list.Add(vo);
            }
            return list;
        }

        public BingoVO BuildBingoVO(JsonData json)
        {
            var vo = new BingoVO();
            json2vo(vo, json);
            
            // Each timestamp is set only when its node is non-null, so absent values keep the VO's
            // defaults. Parsing uses DateTime.Parse, which throws FormatException on text it
            // cannot read.
            if(json["completed_at"] != null) vo.completed_at = DateTime.Parse(json["completed_at"].ToString());
            if(json["reward_received_at"] != null) vo.reward_received_at = DateTime.Parse(json["reward_received_at"].ToString());
            
            // Completion and reward-receipt pairs follow for the left, center and right columns,
            // then the top, center and bottom rows, then the slash and backslash lines.
            if(json["left_column_completed_at"] != null) vo.left_column_completed_at = DateTime.Parse(json["left_column_completed_at"].ToString());
            if(json["left_column_reward_received_at"] != null) vo.left_column_reward_received_at = DateTime.Parse(json["left_column_reward_received_at"].ToString());
            if(json["center_column_completed_at"] != null) vo.center_column_completed_at = DateTime.Parse(json["center_column_completed_at"].ToString());
            if(json["center_column_reward_received_at"] != null) vo.center_column_reward_received_at = DateTime.Parse(json["center_column_reward_received_at"].ToString());
            if(json["right_column_completed_at"] != null) vo.right_column_completed_at = DateTime.Parse(json["right_column_completed_at"].ToString());
            if(json["right_column_reward_received_at"] != null) vo.right_column_reward_received_at = DateTime.Parse(json["right_column_reward_received_at"].ToString());
            
            if(json["top_row_completed_at"] != null) vo.top_row_completed_at = DateTime.Parse(json["top_row_completed_at"].ToString());
            if(json["top_row_reward_received_at"] != null) vo.top_row_reward_received_at = DateTime.Parse(json["top_row_reward_received_at"].ToString());
            if(json["center_row_completed_at"] != null) vo.center_row_completed_at = DateTime.Parse(json["center_row_completed_at"].ToString());
            if(json["center_row_reward_received_at"] != null) vo.center_row_reward_received_at = DateTime.Parse(json["center_row_reward_received_at"].ToString());
            if(json["bottom_row_completed_at"] != null) vo.bottom_row_completed_at = DateTime.Parse(json["bottom_row_completed_at"].ToString());
            if(json["bottom_row_reward_received_at"] != null) vo.bottom_row_reward_received_at = DateTime.Parse(json["bottom_row_reward_received_at"].ToString());
            
            if(json["slash_completed_at"] != null) vo.slash_completed_at = DateTime.Parse(json["slash_completed_at"].ToString());
            if(json["slash_reward_received_at"] != null) vo.slash_reward_received_at = DateTime.Parse(json["slash_reward_received_at"].ToString());
            if(json["backslash_completed_at"] != null) vo.backslash_completed_at = DateTime.Parse(json["backslash_completed_at"].ToString());
            if(json["backslash_reward_received_at"] != null) vo.backslash_reward_received_at = DateTime.Parse(json["backslash_reward_received_at"].ToString());
            
            // cells is replaced only when the reply includes it; otherwise the VO's value is left
            // as is.
            if (json["cells"] != null)
            {
                vo.cells = new List<BingoCellVO>();
                for (var i = 0; i < json["cells"].Count; i++)
                {
                    BingoCellVO cellVO = BuildBingoCellVO(json["cells"][i]);
                    vo.cells.Add(cellVO);
                }
            }
            return vo;
        }
        
        public BingoCellVO BuildBingoCellVO(JsonData json)
        {
            var vo = new BingoCellVO();
            json2vo(vo, json);
            // As in BuildBingoVO, the two timestamps are parsed after the generic mapping and only
            // when non-null.
            if(json["completed_at"] != null) vo.completed_at = DateTime.Parse(json["completed_at"].ToString());
            if(json["seen_at"] != null) vo.seen_at = DateTime.Parse(json["seen_at"].ToString());
            return vo;
        }


        public List<BingoVO> BuildEmptyBingoVOs(List<int> codes)
        {
            var list = new List<BingoVO>();
            foreach (var code in codes)
            {
                var vo = BuildEmptyBingoVO(code);
                list.Add(vo);
            }

            return list;
        }

        public BingoVO BuildEmptyBingoVO(int code)
        {
            var vo = new BingoVO();
            vo.bingo_code = code;
            // The cell codes come from vo.master, read after bingo_code has been assigned.
            vo.cells = BuildEmptyBingoCellVOs(vo.master.cells.Select(a => a.code).ToList());
            return vo;
        }

		/// <summary>
		/// Lays codes out row by row on a 3 by 3 grid, consuming them in order: codes[0..2] fill
		/// row 0, and codes[5] lands at row 1, column 2. Fewer than nine codes make the List
		/// indexer throw ArgumentOutOfRangeException; codes beyond the ninth are ignored.
		/// </summary>
		public List<BingoCellVO> BuildEmptyBingoCellVOs(List<int> codes)
		{
            var list = new List<BingoCellVO>();
            var index = 0;
            for (var i = 0; i < 3; i++)
            {
                for (var j = 0; j < 3; j++)
                {
                    var code = codes[index];
                    index++;
                    var vo = BuildEmptyBingoCellVO(code, i, j);
                    list.Add(vo);
                }
            }

            return list;
		}
        
        public BingoCellVO BuildEmptyBingoCellVO(int code, int row, int column)
        {
            var vo = new BingoCellVO();
            vo.bingo_cell_code = code;
            vo.row = row;
            vo.column = column;
            return vo;
        }
    }
}
