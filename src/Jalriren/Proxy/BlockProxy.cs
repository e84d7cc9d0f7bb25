/*
 * Reports a player block to the server, sending the player id and the reason as its enum's integer
 * value, and calls back once the reply arrives.
 */
using UnityEngine;
using LitJson;
using Jalriren.Core;

namespace Jalriren.Proxy
{
    public class BlockProxy : BaseProxy
    {
        public BlockProxy() { }

        public void Block(int playerID, VO.BlockVO.REASONS reason, System.Action callback)
        {
            var data = new JsonData();
            data["id"] = playerID;
            data["reason"] = (int)reason;
            loader.PostJSON("/api/blocks.json", data, (json) => {
                callback();
            });
        }
    }
}
