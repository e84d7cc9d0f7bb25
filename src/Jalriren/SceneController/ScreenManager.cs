/*
 * Keeps a stack of open ScreenBase screens in one static list, where the last entry is the visible
 * screen and earlier ones are hidden. Open pushes onto the stack or rewinds it, Return and Remove
 * pop it and reveal the screen underneath, and every change binds the overlay return button again
 * through SceneLoader. Entries whose screen has been destroyed are pruned whenever the current
 * entry or a previous screen is looked up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Scenes.Matching;

namespace Jalriren.SceneController
{
    /// <summary>
    /// Screen を開いた順に履歴として持つ。Return で一つ前の画面に戻り、GetPreScreen(n) で n 個前の画面を返す。
    /// </summary>
    public static class ScreenManager
    {
        private const float FADE_DURATION = 0.2f;

        /// <summary>
        /// One stack slot: the screen plus the return options it was last opened with.
        /// </summary>
        private class Entry
        {
            public ScreenBase screen;
            public bool addBackScreenManager;
            public bool isBackToPreScreen;
        }

        /// <summary>
        /// 開いた画面の履歴。最後が今の画面。
        /// </summary>
        private static readonly List<Entry> _entries = new List<Entry>();

        public static bool isOpenAnyScreen
        {
            get { return current != null; }
        }

        private static Entry current
        {
            get
            {
                // Pruning here keeps destroyed screens from being treated as current; Unity's null
                // check is true for destroyed objects.
                _entries.RemoveAll(entry => entry.screen == null);
                return _entries.Count > 0 ? _entries[_entries.Count - 1] : null;
            }
        }

        /// <summary>
        /// 履歴の中で一番新しい部屋選び（協力戦の部屋一覧）の画面が何個前か。無ければ 1（一つ前）。
        /// </summary>
        public static int RecentInHistoryRandomSelectScreen
        {
            get
            {
                // Starts at 1 to skip the current screen, and each GetPreScreen call also prunes.
                // With the history [Raid, A, B] this returns 2.
                for (int n = 1; n < _entries.Count; n++)
                {
                    if (GetPreScreen(n) is RaidMenuScreen)
                    {
                        return n;
                    }
                }
                return 1;
            }
        }

        /// <summary>
        /// 画面を今の画面の上に開く。履歴にある画面を開いた時は、その上の画面を戻るとして閉じてその画面まで戻る。
        /// </summary>
        /// <param name="addBackScreenManager">オーバーレイの戻るボタンをこの画面の onReturnClick にする。false なら画面が開いている間は戻るボタンを出さない</param>
        /// <param name="isBackToPreScreen">この画面から Return した時に前の画面に戻る。false で戻るボタンをこの画面にしたなら全ての画面を閉じる</param>
        /// <param name="withModal">画面の Modal のタップで、tapModalToClose なら onReturnClick を呼ぶ</param>
        /// <param name="isSaveAsPrevScreen">今の画面を前の画面として（隠して）履歴に残す。false なら閉じる</param>
        public static void Open(ScreenBase screen, bool addBackScreenManager = false, bool isBackToPreScreen = true, bool withModal = true, bool isSaveAsPrevScreen = true)
        {
            var prev = current;
            // A screen already in the history is reopened in place rather than pushed again.
            int index = _entries.FindIndex(entry => entry.screen == screen);
            Entry opened;
            if (index >= 0)
            {
                // Everything above it is taken off and closed from the top down; for example,
                // reopening A in the history [A, B, C] closes C, then B.
                var aboveEntries = _entries.GetRange(index + 1, _entries.Count - index - 1);
                _entries.RemoveRange(index + 1, aboveEntries.Count);
                aboveEntries.Reverse();
                foreach (var above in aboveEntries)
                {
                    above.screen.CloseByReturn();
                }
                opened = _entries[index];
            }
            else
            {
                if (prev != null)
                {
                    // Saving hides the previous screen but keeps its entry; otherwise the entry is
                    // dropped before Close, so Remove has nothing left to act on.
                    if (isSaveAsPrevScreen)
                    {
                        prev.screen.gameObject.SetActive(false);
                    }
                    else
                    {
                        _entries.Remove(prev);
                        prev.screen.Close();
                    }
                }
                // Screens without a parent go under MainCanvas/MainContent and keep their local
                // layout, because worldPositionStays is false.
                if (screen.transform.parent == null)
                {
                    screen.transform.SetParent(SceneLoader.Instance.FindDeep("MainCanvas").FindDeep("MainContent").transform, false);
                }
                opened = new Entry { screen = screen };
                _entries.Add(opened);
            }
            // Options are overwritten on reopen, so the latest Open call decides the return
            // behaviour.
            opened.addBackScreenManager = addBackScreenManager;
            opened.isBackToPreScreen = isBackToPreScreen;

            if (screen.onBeforeOpen != null)
            {
                screen.onBeforeOpen();
            }
            // Activated even if it was hidden as a previous screen, and moved last so it draws
            // above its siblings.
            screen.gameObject.SetActive(true);
            screen.transform.SetAsLastSibling();
            if (withModal)
            {
                SetModal(screen);
            }
            // Every open fades from alpha 0, a reopened screen included.
            FadeIn(screen);
            UpdateReturnButton();
        }

        /// <summary>
        /// 今の画面を閉じて一つ前の画面を表示する。isBackToPreScreen を false、addBackScreenManager を true で開いた画面からは全ての画面を閉じる。
        /// </summary>
        public static void Return()
        {
            var entry = current;
            if (entry == null)
            {
                return;
            }
            // The entry is removed before the screen closes, so current already points at the
            // screen beneath.
            _entries.Remove(entry);
            entry.screen.CloseByReturn();
            // When isBackToPreScreen is false and the return button is bound to this screen, the
            // rest of the history is closed too.
            if (!entry.isBackToPreScreen && entry.addBackScreenManager)
            {
                CloseAllScreen();
            }
            ShowCurrentScreen();
        }

        public static void CloseAllScreen()
        {
            // Works on a reversed copy and clears the list first, so any Remove triggered while
            // closing finds nothing, and screens close newest first.
            var entries = new List<Entry>(_entries);
            entries.Reverse();
            _entries.Clear();
            foreach (var entry in entries)
            {
                if (entry.screen != null)
                {
                    entry.screen.Close();
                }
            }
            // The return button is bound again only if something was open.
            if (entries.Count > 0)
            {
                UpdateReturnButton();
            }
        }

        /// <summary>
        /// 今の画面より前の画面を全て閉じる。
        /// </summary>
        public static void ClearAllPreScreenStacks()
        {
            var entry = current;
            if (entry == null)
            {
                return;
            }
            // Everything below the current screen; these are closed newest first once the list
            // holds only the current entry.
            var preEntries = _entries.GetRange(0, _entries.Count - 1);
            preEntries.Reverse();
            _entries.Clear();
            _entries.Add(entry);
            foreach (var pre in preEntries)
            {
                pre.screen.Close();
            }
        }

        public static void CloseScreenByName(string name)
        {
            // FindAll returns a new list, so Close removing entries does not disturb the loop;
            // every screen with that GameObject name is closed.
            foreach (var entry in _entries.FindAll(a => a.screen != null && a.screen.name == name))
            {
                entry.screen.Close();
            }
        }

        /// <summary>
        /// n 個前の画面（0 なら今の画面）。無ければ null。
        /// </summary>
        public static ScreenBase GetPreScreen(int n)
        {
            _entries.RemoveAll(entry => entry.screen == null);
            // With 3 entries, n 0 gives index 2 (the current screen), n 2 gives index 0, and n 3
            // gives -1 and so null.
            int index = _entries.Count - 1 - n;
            if (n < 0 || index < 0)
            {
                return null;
            }
            return _entries[index].screen;
        }

        /// <summary>
        /// ScreenBase.Close から呼ぶ。履歴から外し、今の画面だったなら一つ前を表示する。
        /// </summary>
        internal static void Remove(ScreenBase screen)
        {
            int index = _entries.FindIndex(entry => entry.screen == screen);
            if (index < 0)
            {
                return;
            }
            _entries.RemoveAt(index);
            // After RemoveAt, an index equal to Count means the removed entry was on top; removing
            // a hidden screen lower down changes nothing on screen.
            if (index == _entries.Count)
            {
                ShowCurrentScreen();
            }
        }

        private static void ShowCurrentScreen()
        {
            var entry = current;
            if (entry != null)
            {
                // Shows again the screen that was hidden when another was opened over it.
                entry.screen.gameObject.SetActive(true);
            }
            UpdateReturnButton();
        }

        /// <summary>
        /// 画面が無ければシーンの戻り先。画面があれば addBackScreenManager で開いた画面なら その onReturnClick、
        /// そうでなければ戻るボタンは出さない。
        /// </summary>
        private static void UpdateReturnButton()
        {
            var entry = current;
            // With no screen, or one opened without addBackScreenManager, the action is cleared
            // through SceneLoader.
            if (entry == null || !entry.addBackScreenManager)
            {
                SceneLoader.Instance.SetOnClickReturnButtonAction(null);
                return;
            }
            var screen = entry.screen;
            SceneLoader.Instance.SetOnClickReturnButtonAction(() =>
            {
                // onReturnClick is read at click time, so a screen may change it after opening.
                var onReturnClick = screen.onReturnClick;
                if (onReturnClick != null)
                {
                    onReturnClick();
                }
            });
        }

        private static void SetModal(ScreenBase screen)
        {
            var modal = screen.FindDeep("Modal");
            if (modal == null)
            {
                return;
            }
            modal.SetActive(true);
            var button = modal.GetComponent<Button>() ?? modal.AddComponent<Button>();
            // Removing old listeners keeps handlers from piling up when the same screen is opened
            // again.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                var onReturnClick = screen.onReturnClick;
                // A tap closes only if the screen allows it and has a return action.
                if (screen.tapModalToClose && onReturnClick != null)
                {
                    onReturnClick();
                }
            });
        }

        private static void FadeIn(ScreenBase screen)
        {
            var canvasGroup = screen.GetComponent<CanvasGroup>() ?? screen.gameObject.AddComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;
            var config = new GoTweenConfig();
            config.floatProp("alpha", 1f);
            Go.to(canvasGroup, FADE_DURATION, config);
        }
    }
}
