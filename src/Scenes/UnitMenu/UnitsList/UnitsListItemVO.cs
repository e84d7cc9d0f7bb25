using System;
using UnityEngine;
using Jalriren.VO;

namespace Scenes.UnitMenu.UnitsList
{
    /// <summary>
    /// Data for one unit cell. The icon tint and the overlay text let a screen mark units it will
    /// not take; both default to a plain icon.
    /// </summary>
    public class UnitsListItemVO
    {
        public UnitVO unitVO;
        public Action<UnitVO> onClick;
        /// <summary>
        /// Handed the cell's GameObject whenever a selected unit's cell is drawn.
        /// </summary>
        public Action<GameObject> onSelected;
        public bool isSelected;
        public Color color = Color.white;
        public string overlayText = string.Empty;
        public Color overlayTextColor = Color.white;
    }
}
