/*
 * Holds the title list filter as a singleton: which acquisition status to show and, for each title
 * kind, whether that kind is excluded. Every kind starts included and the status starts at All.
 * The filter window copies these values, edits the copy and writes them back.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Jalriren.Core
{
    public class TitleFilter : SavableSingleton<TitleFilter>
    {
        public int titleStatus;
        /// <summary>
        /// Keyed by the int value of TitleKinds; true means that kind is removed from the list. The
        /// filter window maps button index i to key i, so button order must follow this enum order.
        /// </summary>
        public Dictionary<int,bool> removeTitleKinds;

        public enum TitleKinds
        {
            Nomal,
            Event,
            Sword,
            Spear,
            Ax,
            Bow,
            Art,
            Heal
        }

        public enum TitleStatus
        {
            Getting,
            All,
            Notiong
        }

        public TitleFilter()
        {
            removeTitleKinds = new Dictionary<int, bool>()
            {
                {(int)TitleKinds.Nomal,false},
                {(int)TitleKinds.Event,false},
                {(int)TitleKinds.Sword,false},
                {(int)TitleKinds.Spear,false},
                {(int)TitleKinds.Ax,false},
                {(int)TitleKinds.Bow,false},
                {(int)TitleKinds.Art,false},
                {(int)TitleKinds.Heal,false}
            };
            titleStatus = (int)TitleStatus.All;
        }
        public void SetRemoveTitleKinds(int kind)
        {
            // The dictionary indexer adds a missing key instead of throwing, so an unknown kind is
            // stored as a new entry.
            removeTitleKinds[kind] = true;
        }

        public void PargeRemoveTitleKinds(int kind)
        {
            removeTitleKinds[kind] = false;
        }

        public void SetTitleStatus(int status)
        {
            titleStatus = status;
        }
    }
}
