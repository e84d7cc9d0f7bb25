/*
 * Fetches a tutorial definition from the server by its number, credits the rewards the reply
 * carries to the shared player state, and hands the caller a TutorialVO of ordered steps. Show
 * sends the request. On success it updates Core.App.core.playerVO, then AddItemsForTutorial merges
 * points, money, key rings and items. After that BuildTutorialVO turns the tutorial_masters array
 * into StepVOs through BuildStepVO. All of this state is changed before the callback runs, so the
 * caller already sees the rewards applied.
 */
using System;
using System.Collections.Generic;
using Jalriren.VO;
using LitJson;
using UnityEngine;

namespace Jalriren.Proxy
{
    public class TutorialProxy : BaseProxy
    {
        public TutorialProxy() : base()
        {
        }

        public void Show(int kind, Action<TutorialVO> callback, Action errorCallback)
        {
            loader.GetJSON("/api/tutorials/" + kind + ".json", null, (json) =>
            {
                // Only tutorial 202 clears the player's isFirst flag; every other kind just
                // unlocks itself on the next line.
                if (kind == 202)
                {
                    Core.App.core.playerVO.isFirst = false;
                }

                Core.App.core.playerVO.UnlockTutorial(kind);

                // Rewards are merged into shared state before the callback, so any screen opened
                // from the callback already shows them.
                AddItemsForTutorial(json);
                callback(BuildTutorialVO(json["tutorial_masters"]));

            }, (json) =>
            {
                errorCallback();

            });
        }

        private void AddItemsForTutorial(JsonData json)
        {
            if (json["power"] != null)
            {
                Core.App.core.playerVO.point += (int)json["power"];
            }
            if (json["money"] != null)
            {
                Core.App.core.playerVO.money += (int)json["money"];
            }
            if (json["key_rings"] != null)
            {
                for (var i = 0; i < json["key_rings"].Count; i++)
                {
                    KeyRingVO keyRing = BuildKeyRingVO(json["key_rings"][i]);
                    // Key rings are deduplicated by id, so a reply that repeats a ring the player
                    // already owns adds nothing.
                    if (Core.App.core.playerVO.keyRings.Find(a => a.id == keyRing.id) == null)
                    {
                        Core.App.core.playerVO.keyRings.Add(keyRing);
                    }
                }
            }
            if (json["items"] != null)
            {
                for (var i = 0; i < json["items"].Count; i++)
                {
                    ItemVO item = BuildItemVO(json["items"][i]);
                    // Items stack by item_code: an existing entry with num 3 plus a reward of num
                    // 2 becomes 5, while an unknown code is appended as a new entry.
                    ItemVO hit = Core.App.core.items.Find(x => x.item_code == item.item_code);
                    if (hit != null)
                    {
                        Core.App.core.items.Find(x => x.item_code == item.item_code).num += item.num;
                    }
                    else
                    {
                        Core.App.core.items.Add(item);
                    }
                }
            }
        }

        private TutorialVO BuildTutorialVO(JsonData json)
        {
            TutorialVO tutorialVO = new TutorialVO();

            tutorialVO.stepVOs = new List<StepVO>();
            // Steps keep the order of the JSON array; an empty array gives a TutorialVO with an
            // empty stepVOs list.
            for (var i = 0; i < json.Count; i++) {
                StepVO stepVO = BuildStepVO(json[i]);
                tutorialVO.stepVOs.Add(stepVO);
            }

            return tutorialVO;
        }

        private StepVO BuildStepVO(JsonData json)
        {
            StepVO stepVO = new StepVO();

            json2vo(stepVO, json);
            // story_master is optional per step; without it storyVO stays at its default.
            if (json["story_master"] != null) {
                stepVO.storyVO = BuildStoryVO(json["story_master"]);
            }

            return stepVO;
        }
    }
}
