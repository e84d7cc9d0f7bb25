/*
 * Carries the outcome of a partner level-up: the unit, levels gained, experience and merit values
 * before the change, the amounts added, and the abilities newly learned.
 */
using System.Collections.Generic;
/* パートナーレベルアップ後のVOクラス群
 */

namespace Jalriren.VO
{
public class LevelUpResultUnitVO
{
    public UnitVO unitVO;
    public int levelup_times;
    public int exp_old;
    public int exp_next_old;
    public int merit_exp_old;
    public int add_exp;
    public int add_merit_point;
    public List<ActiveAbilityVO> learnedActiveAbilityVOs;
    public List<PassiveAbilityVO> learnedPassiveAbilityVOs;
    public List<PassiveAbilityVO> learnedHeroinePassiveAbilityVOs;
}
}
