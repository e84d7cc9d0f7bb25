/*
 * Checks value objects and master tables directly, with no server. MasterVO.Initialize builds its
 * lookup dictionaries from the lists; StatusVO does stat arithmetic; PartyVO fills slots and
 * clones; VoiceMasterVO.PickVoice filters voices; the proxies build PlayerVO and UnitVO from API
 * JSON parsed by LitJson. Some tests write the shared App.core and MasterVO.Instance, which is why
 * the class joins the "Player" collection.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using LitJson;
using UnityEngine;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>The master tables, the player's party edits, status arithmetic and the voice pick.</summary>
    [Collection("Player")]
    public class VOTests
    {
        /// <summary>A MasterVO whose every list is empty, as Initialize needs.</summary>
        static MasterVO EmptyMasters()
        {
            // Every public field of type List<T> gets a new empty list by reflection, and
            // GameInfoVO is set too. Tests then fill only the tables they need.
            var masters = ScriptableObject.CreateInstance<MasterVO>();
            foreach (var field in typeof(MasterVO).GetFields())
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(masters, Activator.CreateInstance(field.FieldType));
            masters.GameInfoVO = new GameInfoVO();
            return masters;
        }

        [Fact]
        public void InitializeKeysEachTableAsTheGameLooksItUp()
        {
            var m = EmptyMasters();
            m.ItemMasterVOs.Add(new ItemMasterVO { code = 7, kind = 7 });
            m.StampMasterVOs.Add(new StampMasterVO { name = "hello" });
            m.JobMasterVOs.Add(new JobMasterVO { code = 11, exp_group = 2 });
            m.JobLevelMasterVOs.Add(new JobLevelMasterVO { exp_group = 2, level = 1, next_exp = 100 });
            m.JobLevelMasterVOs.Add(new JobLevelMasterVO { exp_group = 2, level = 2, next_exp = 250 });
            m.JobAttributeMasterVOs.Add(new JobAttributeMasterVO { code = 30001, level = 1 });
            m.KeyRingComposingMasterVOs.Add(new KeyRingComposingMasterVO { key_ring_code = 5 });
            m.KeyRingComposingMasterVOs.Add(new KeyRingComposingMasterVO { key_ring_code = 5 });
            m.EmblemRankMasterVOs.Add(new EmblemRankMasterVO { rank = 3 });
            m.Initialize();

            Assert.Equal(7, m.ItemMasterDic[7].kind);
            Assert.True(m.StampMasterDic.ContainsKey("hello"));
            Assert.Equal(2, m.JobExpGroupMasterDic[11]);
            // The job-level table is keyed by exp group, then level: group 2, level 2 gives the
            // next_exp of 250.
            Assert.Equal(250, m.NextJobExpMasterDic[2][2]);
            // Code 30001 at level 1 is found under keys 3 and then 1.
            Assert.Equal(30001, m.JobAttributeMasterDic[3][1].code);
            // Composing rows are grouped per key-ring code, so both rows with code 5 are kept in
            // one list.
            Assert.Equal(2, m.KeyRingComposingMasterDic[5].Count);
            Assert.True(m.EmblemRankMasterDic.ContainsKey(3));

            m.QuestMasterVOs.Add(new QuestMasterVO { code = 1 });
            m.QuestMasterVOs.Add(new QuestMasterVO { code = 1 });
            // Initializing again with two quests of code 1 throws ArgumentException; duplicate
            // codes are not merged.
            Assert.Throws<ArgumentException>(() => m.Initialize());
        }

        [Fact]
        public void StatusDiffIsAfterMinusBeforeAndSumAddsEveryStat()
        {
            var before = new StatusVO { hp = 100, physical_offence = 20, resistance_attr21 = 5 };
            var after = new StatusVO { hp = 130, physical_offence = 18, resistance_attr21 = 5 };

            // Each stat of the diff is after minus before (130 - 100 = 30, 18 - 20 = -2). Each
            // stat of the sum adds both values.
            var diff = StatusVO.GetDiffStatusVO(before, after);
            Assert.Equal(30, diff.hp);
            Assert.Equal(-2, diff.physical_offence);
            Assert.Equal(0, diff.resistance_attr21);

            var sum = StatusVO.GetSumStatusVO(before, after);
            Assert.Equal(230, sum.hp);
            Assert.Equal(38, sum.physical_offence);
            Assert.Equal(10, sum.resistance_attr21);
        }

        [Fact]
        public void PartyEditsFillTheFirstFreeSlotAndTheCopyStaysApart()
        {
            // PartyVO looks units up in App.core.unitVOs, so the shared list is cleared and
            // refilled with ids 1 to 4.
            App.core.unitVOs.Clear();
            for (int id = 1; id <= 4; id++) App.core.unitVOs.Add(new UnitVO { id = id });
            var party = new PartyVO { kind = (int)PartyVO.KINDS.MAIN, index = 0 };
            party.AddUnitVO(App.core.unitVOs[0]);
            party.AddUnitVO(App.core.unitVOs[1]);
            party.AddUnitVO(App.core.unitVOs[2]);

            party.RemoveUnitVO(App.core.unitVOs[1]);
            // Removing unit 2 leaves its slot empty, and unitIds lists only filled slots.
            Assert.Equal(new List<int> { 1, 3 }, party.unitIds);
            party.AddUnitVO(App.core.unitVOs[3]);
            // Unit 4 goes into the first free slot, slot 1, between units 1 and 3.
            Assert.Equal(new List<int> { 1, 4, 3 }, party.unitIds);
            Assert.Same(App.core.unitVOs[3], party.unitVOs[1]);

            // Edits to the clone (slot 0 to unit 2, unit 3 removed) leave the original at 1, 4, 3.
            var copy = party.Clone();
            copy.partyUnitVOs[0].unit_id = 2;
            copy.RemoveUnitVO(App.core.unitVOs[2]);
            Assert.Equal(new List<int> { 1, 4, 3 }, party.unitIds);

            party.UpdatePartyUnitVOs(copy.partyUnitVOs);
            Assert.Equal(new List<int> { 2, 4 }, party.unitIds);
            // UpdatePartyUnitVOs takes the clone's slots as values, 2 and 4, but not the same
            // objects.
            Assert.NotSame(copy.partyUnitVOs[0], party.partyUnitVOs[0]);
        }

        [Fact]
        public void PickVoiceKeepsToKindCategoryNpcAndPeriod()
        {
            var m = EmptyMasters();
            m.NpcMasterVOs.Add(new NpcMasterVO { code = 1 });
            m.NpcMasterVOs.Add(new NpcMasterVO { code = 2, required_area_code = 500 });
            m.VoiceMasterVOs.Add(new VoiceMasterVO { code = 1, kind = 11, category = 0, npc_code = 1 });
            m.VoiceMasterVOs.Add(new VoiceMasterVO { code = 2, kind = 11, category = 0, npc_code = 2 });
            m.VoiceMasterVOs.Add(new VoiceMasterVO { code = 3, kind = 11, category = 1, npc_code = 1 });
            m.VoiceMasterVOs.Add(new VoiceMasterVO { code = 4, kind = 12, category = 0, npc_code = 1 });
            // Voice 5 would match but its period has ended, and voice 4 is of kind 12; neither may
            // be picked for kind 11, category 0.
            m.VoiceMasterVOs.Add(new VoiceMasterVO { code = 5, kind = 11, category = 0, npc_code = 1, end_at_str = "2000/01/01 00:00:00" });
            m.Initialize();
            // PickVoice reads MasterVO.Instance and the player's current area, so both shared
            // values are set here.
            MasterVO.Instance = m;
            App.core.playerVO.current_area_code = 100;

            // NPC 2 cannot come home yet, so any-NPC picks only voice 1; asked by code it still speaks.
            for (int i = 0; i < 20; i++) Assert.Equal(1, VoiceMasterVO.PickVoice(11, 0, 0).code);
            Assert.Equal(1, VoiceMasterVO.PickVoice(11, 0, 0).npcMaster.code);
            // Asking for NPC 2 by code returns voice 2 even though the area 100 is below its
            // required 500.
            Assert.Equal(2, VoiceMasterVO.PickVoice(11, 0, 2).code);
            Assert.Equal(3, VoiceMasterVO.PickVoice(11, 1, 0).code);
            // No voice of kind 13 exists, so null comes back instead of an exception.
            Assert.Null(VoiceMasterVO.PickVoice(13, 0, 0));
        }

        [Fact]
        public void PlayerAndUnitAreFilledFromTheApiJsonAsTheProxiesReadIt()
        {
            var player = App.proxy.playerProxy.BuildPlayerVO(JsonMapper.ToObject(@"{""id"":5,""rank"":3,""display_id"":""000000123"",
                ""ap"":10,""next_rank_up_exp"":400,""events"":[{""event_code"":2,""current_area_code"":400101}],
                ""unlocked_tutorials"":{""101"":true,""102"":false},""avatars"":[],
                ""towers"":[{""tower_code"":1,""current_area_code"":110101,""units"":[{""id"":9,""unit_id"":1,""hp"":0,""mp"":3}],
                    ""chests"":[{""id"":4,""dropped_at"":""2020/01/02 03:04:05""}],""last_revived_at"":null}]}"));
            Assert.Equal("000000123", player.display_id);
            // next_rank_up_exp in the JSON fills rank_up_exp.
            Assert.Equal(400, player.rank_up_exp);
            Assert.True(player.IsUnlockTutorial(101));
            Assert.False(player.IsUnlockTutorial(102));
            Assert.Equal(400101, player.current_event_area_code(2));
            // An event code missing from events reads as area 0.
            Assert.Equal(0, player.current_event_area_code(3));
            // Towers are keyed by tower_code. Unit 1 there has hp 0, so it counts as dead.
            Assert.True(player.towers[1].isDeadUnit(1));
            // dropped_at is parsed from the year/month/day hour:minute:second form.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), player.towers[1].chests[0].dropped_at);

            var unit = App.proxy.unitProxy.BuildOrUpdateUnitVO(JsonMapper.ToObject(@"{""id"":1,""appearance_code"":12,
                ""total_attrs"":[1200,80,150,90,60,70,30,40,100,5,6,7,8,9,11,12,13,14,15,16],
                ""active_ability_codes"":[],""passive_abilities"":[{""code"":3},{""code"":1}]}"));
            // total_attrs is read by position: the first nine fill HP through double ratio, and
            // the twentieth fills resistance_attr21.
            Assert.Equal(new[] { 1200, 80, 150, 90, 60, 70, 30, 40, 100, 16 }, new[] { unit.max_hp, unit.max_mp,
                unit.physical_offence, unit.physical_defence, unit.magical_offence, unit.magical_defence,
                unit.total_mind, unit.total_agility, unit.total_double_ratio, unit.total_resistance_attr21 });
            // Passive abilities come back sorted by code: 3, 1 becomes 1, 3.
            Assert.Equal(new[] { 1, 3 }, unit.passive_abilities.Select(a => a.code));
            // The image name is built from appearance_code 12, padded to three digits.
            Assert.Equal("c_0_012_0001", unit.image_name);
            Assert.Empty(unit.effects);
        }
    }
}
