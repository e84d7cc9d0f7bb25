/*
 * Wraps a BattleUnitBase and exposes read-only views of its unitVOBase state: identity, index, HP,
 * life and status-effect flags. It also answers buff-membership queries and holds a buff
 * notification callback. Dispose drops both the unit reference and the callback, while
 * DisposeAction drops only the callback.
 */
using System;
using UnityEngine;
using Jalriren.Battle.BattleInfo;

namespace Jalriren.Battle.Unit
{
    public class BattleUnitInfo
    {
        /// <summary>
        /// Set by the constructor and nulled by Dispose. Every getter reads through it, and all but
        /// alive assume it and its unitVOBase are non-null.
        /// </summary>
        BattleUnitBase _battleUnitBase;

        /// <summary>
        /// Nothing here invokes this callback; Dispose and DisposeAction both reset it to null.
        /// </summary>
        public Action<Jalriren.Battle.BattleInfo.Buff> OnBuffNotify;

        public BattleUnitInfo(BattleUnitBase battleUnitBase)
        {
            _battleUnitBase = battleUnitBase;            
        }

        public virtual void Dispose()
        {            
            _battleUnitBase = null;            
            OnBuffNotify = null;
        }

        public int id
        {
            get { return _battleUnitBase.unitVOBase.id; }
        }

        public int battle_index
        {
            get { return _battleUnitBase.unitVOBase.battle_index; }
        }

        public int battle_real_hp
        {
            get { return _battleUnitBase.unitVOBase.battle_real_hp; }
        }

        /// <summary>
        /// This getter alone checks for a cleared unit or a missing unitVOBase, returning false
        /// instead of dereferencing null.
        /// </summary>
        public bool alive
        {
            get
            {
                if (_battleUnitBase == null)
                    return false;
                if (_battleUnitBase.unitVOBase == null)
                    return false;
                return _battleUnitBase.unitVOBase.alive;
            }
        }

        public bool hasStun
        {
            get
            {
                return _battleUnitBase.unitVOBase.hasStun;
            }
        }

        public bool hasFrozen
        {
            get
            {
                return _battleUnitBase.unitVOBase.hasFrozen;
            }
        }

        /// <summary>
        /// Reads the unitVOBase hasPoison flag under this property's spelling.
        /// </summary>
        public bool hasPoision
        {
            get
            {
                return _battleUnitBase.unitVOBase.hasPoison;
            }
        }

        public bool hasBurn
        {
            get
            {
                return _battleUnitBase.unitVOBase.hasBurn;
            }
        }

        public bool hasWind
        {
            get
            {
                return _battleUnitBase.unitVOBase.hasWind;
            }
        }

        public bool hasSleep
        {
            get
            {
                return _battleUnitBase.unitVOBase.hasSleep;
            }
        }

        /// <summary>
        /// Tests whether the base unit's buffList contains the given int value.
        /// </summary>
        public bool HasBuff(int a_buff)
        {
            return _battleUnitBase.buffList.Contains(a_buff);
        }

        /// <summary>
        /// Unlike Dispose, this keeps the unit reference, so the getters stay usable afterwards.
        /// </summary>
        public void DisposeAction()
        {
            OnBuffNotify = null;
        }
    }
}
