/*
 * Checks client UI pieces in process, without a server or device. The pieces are table-view cell
 * pooling, swipe detection, the unit and key-ring sort windows, and movie-clip frame timing. Each
 * test builds its GameObjects directly and advances the shared Player loop with Player.Frame,
 * sometimes with an explicit step in seconds. The constructor resets Player before every test, and
 * the static constructor points the persistent data path at a new temporary folder once per run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Jalriren.Core;
using Jalriren.SwfMovieClip;
using Jalriren.UI;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Jalriren.Tests
{
    /// <summary>
    /// The "Player" collection keeps xUnit from running these tests in parallel with other classes
    /// that share the static Player loop and singletons.
    /// </summary>
    [Collection("Player")]
    public class UiWidgetTests
    {
        static UiWidgetTests()
        {
            // The folder name includes a new GUID, so each run starts with an empty persistent
            // data folder.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "jalriren-tests-" + Guid.NewGuid().ToString("N")));
        }

        public UiWidgetTests()
        {
            // xUnit builds a new instance per test, so every test starts from a reset Player.
            Player.Reset();
        }

        /// <summary>
        /// Records the value it was last bound to, so the test can check which data each pooled
        /// cell shows.
        /// </summary>
        class Row : TableViewCell<int>
        {
            public int item;
            public override void UpdateContent(int itemData) { item = itemData; }
        }

        /// <summary>
        /// Every row is 100 high. Show sets the data and lays the cells out again.
        /// </summary>
        class Table : TableViewController<int>
        {
            protected override float CellHeightAtIndex(int index) { return 100f; }
            public void Show(List<int> data) { tableData = data; UpdateContents(); }
        }

        [Fact]
        public void TableViewKeepsAPoolOfCellsAndRebindsThemWhenScrolled()
        {
            var root = new GameObject("Table");
            root.GetRectTransform().sizeDelta = new Vector2(300f, 350f);
            var scrollRect = root.AddComponent<ScrollRect>();
            scrollRect.horizontal = false;
            scrollRect.content = new GameObject("Content").GetRectTransform();
            scrollRect.content.SetParent(root.transform, false);
            var cellBase = new GameObject("Row");
            cellBase.transform.SetParent(scrollRect.content, false);
            cellBase.AddComponent<Row>();
            var table = root.AddComponent<Table>();
            // The private cellBase field is set by reflection to the Row template placed under the
            // content.
            typeof(TableViewController<int>).GetField("cellBase", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(table, cellBase);
            Player.Frame();

            // 20 rows of 100 with spacing 4 in a view 350 high: rows 0-3 show, so 4 cells.
            table.Show(Enumerable.Range(100, 20).ToList());
            var cells = scrollRect.content.GetComponentsInChildren<Row>();
            // Cells are bound in order: index i shows data 100 + i.
            Assert.Equal(new[] { 0, 1, 2, 3 }, cells.Select(c => c.DataIndex));
            Assert.Equal(new[] { 100, 101, 102, 103 }, cells.Select(c => c.item));

            // Scrolled down 520: rows 5-8 show, drawn by the same 4 cells.
            scrollRect.content.anchoredPosition = new Vector2(0f, 520f);
            table.OnScrollPosChanged(new Vector2(0f, 0.5f));
            var reused = scrollRect.content.GetComponentsInChildren<Row>();
            // Sorting both arrays by instance id shows the same four objects were kept, not new
            // ones made.
            Assert.Equal(cells.OrderBy(c => c.GetInstanceID()), reused.OrderBy(c => c.GetInstanceID()));
            Assert.Equal(new[] { 5, 6, 7, 8 }, reused.Select(c => c.DataIndex).OrderBy(i => i));
            Assert.All(reused, c => Assert.Equal(100 + c.DataIndex, c.item));
            // Row tops step by 104, the 100 height plus the spacing of 4. Row 5's top is at -520,
            // level with the 520 scroll, while row 4 (416 to 516) has scrolled out of view.
            Assert.All(reused, c => Assert.Equal(-104f * c.DataIndex, c.Top.y));
        }

        /// <summary>The host's drag line moves a finger over the object: a swipe tells its direction by where the drag ends.</summary>
        [Fact]
        public void ADragOverABannerSwipesItLeftOrRight()
        {
            var canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            var banner = new GameObject("Banner");
            banner.transform.SetParent(canvas.transform, false);
            var swipe = banner.AddComponent<Swipe>();
            int left = 0, right = 0;
            swipe.onSwipeLeft = () => left++;
            swipe.onSwipeRight = () => right++;
            Player.Frame();

            Assert.Null(Host.Touch.Drag("Banner", -100f, 0f));
            // The banner can be named by its full path too. This mostly upward drag counts as
            // neither left nor right, so each counter ends at 1.
            Assert.Null(Host.Touch.Drag("Canvas/Banner", 30f, 40f));
            Assert.Null(Host.Touch.Drag("Banner", 120f, -10f));
            Assert.Equal(1, left);
            Assert.Equal(1, right);
        }

        [Fact]
        public void SortWindowsOrderBySavedTypeAndDirection()
        {
            // GetSortedList reads the sort type and direction from the SortStatus singleton, so
            // the test sets those fields rather than passing them in.
            var status = SavableSingleton<SortStatus>.Instance;
            var a = new UnitVO { job_level = 5, max_hp = 300 };
            var b = new UnitVO { job_level = 9, max_hp = 100 };
            var c = new UnitVO { job_level = 5, max_hp = 200 };
            var units = new List<UnitVO> { a, b, c };

            status.unit_sort_type = (int)SortType.Level;
            status.unit_sort_is_ascending = false;
            // Descending level puts b (9) first. a and c tie at 5 and keep their list order.
            Assert.Equal(new[] { b, a, c }, UnitSortWindow.GetSortedList(units));
            // Flips the saved direction from descending to ascending.
            UnitSortWindow.SortAcsendingChange();
            Assert.True(status.unit_sort_is_ascending);
            Assert.Equal(new[] { a, c, b }, UnitSortWindow.GetSortedList(units));
            status.unit_sort_type = (int)SortType.Hp;
            // HP ascending gives 100, 200, 300: b, c, a.
            Assert.Equal(new[] { b, c, a }, UnitSortWindow.GetSortedList(units));

            var first = new KeyRingVO { id = 1, level = 3, favorited = true };
            var second = new KeyRingVO { id = 2, level = 7 };
            var third = new KeyRingVO { id = 3, level = 1, favorited = true };
            var keyRings = new List<KeyRingVO> { second, third, first };
            status.keyRing_sort_type = (int)KeyRingSortWindow.TYPE.ID;
            status.keyRing_sort_is_ascending = true;
            KeyRingSortWindow.isFavorited = false;
            // With favourites off, ID ascending lists all three key rings by id, whatever their
            // list order.
            Assert.Equal(new[] { first, second, third }, KeyRingSortWindow.GetSortedList(keyRings));
            status.keyRing_sort_type = (int)KeyRingSortWindow.TYPE.LEVEL;
            KeyRingSortWindow.SortAcsendingChange();
            KeyRingSortWindow.isFavorited = true;
            // Favourites only, by level with the direction flipped to descending, gives first
            // (level 3) before third (level 1); second is left out.
            Assert.Equal(new[] { first, third }, KeyRingSortWindow.GetSortedList(keyRings));
        }

        [Fact]
        public void ClipsCountFramesAndReportTheEndOfEachPlay()
        {
            var asset = new GameObject("c_0_012_0001").AddComponent<MovieClipAsset>();
            asset.frameRate = 8;
            asset.frames = Enumerable.Range(0, 5).Select(i => new Rect(i * 0.2f, 0f, 0.2f, 1f)).ToList();
            asset.labels = new List<MovieClipAsset.Label> {
                new MovieClipAsset.Label { name = "attack_f", startFrame = 0, frameCount = 3 },
                new MovieClipAsset.Label { name = "walk_f", startFrame = 3, frameCount = 2 },
            };
            var unit = new GameObject("Unit").AddComponent<ShikihimeMovieClip>();
            unit.Initialize(asset);
            // The clip takes its texture name from the asset's GameObject name.
            Assert.Equal("c_0_012_0001", unit.currentTexture);

            // At 8 frames per second a frame lasts 0.125 s: 3 frames end at the third step.
            int attacks = 0;
            unit.GotoAndPlay("attack_f", false, 1f, () => attacks++);
            Player.Frame(0.125f);
            Player.Frame(0.125f);
            // The callback has not fired after two steps; it fires by the fourth, after which the
            // clip has stopped.
            Assert.Equal(0, attacks);
            Player.Frame(0.125f);
            Player.Frame(0.125f);
            Assert.Equal(1, attacks);
            Assert.False(unit.isPlaying);

            // A loop reports every pass; a label the clip lacks ends on the next frame, not at once.
            int walks = 0;
            unit.GotoAndPlay("walk_f", true, 1f, () => walks++);
            for (int i = 0; i < 4; i++) Player.Frame(0.125f);
            // Two-frame loop, four steps: two passes, each reported, and the clip is still
            // playing.
            Assert.Equal(2, walks);
            Assert.True(unit.isPlaying);
            int downs = 0;
            unit.GotoAndPlay("down_f", false, 1f, () => downs++);
            // The missing label reports nothing at the call itself.
            Assert.Equal(0, downs);
            Player.Frame(0.125f);
            Assert.Equal(1, downs);

            // An effect's MotionLabel plays all its frames.
            var effect = new GameObject("Effect").AddComponent<EffectMovieClip>();
            effect.Initialize(asset);
            int effects = 0;
            effect.GotoAndPlay(EffectMovieClip.MotionLabel, false, 1f, () => effects++);
            for (int i = 0; i < 4; i++) Player.Frame(0.125f);
            Assert.Equal(0, effects);
            Player.Frame(0.125f);
            // All five frames must pass: no report after four steps, one after the fifth.
            Assert.Equal(1, effects);
        }
    }
}
