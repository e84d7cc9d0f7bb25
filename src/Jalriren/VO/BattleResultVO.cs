/*
 * Plain container for one battle's outcome: costs, win flag, defeat count, area progress, rewards,
 * tower chest and mission result.
 */
namespace Jalriren.VO {
  public class BattleResultVO {
    public int ap;
    public int required_item_code;
    public int required_item_num;
    public bool won;
    public int defeat_count;
    public AreaVO areaVO;
    public BattleRewardVO reward;
    public AchievementVO achievementVO;
    public int total_time;
    public TowerChestVO tower_chest;
    public ItemVO mission_reward_item;
    public bool mission_completed;
  }
}
