/*
 * Gives the app one shared object that holds a single instance of every server proxy. All the
 * proxies are created when that object is first built, so callers reach each proxy through
 * AppProxy.Instance instead of constructing their own.
 */
using Jalriren.Proxy;

namespace Jalriren.Core
{
    public class AppProxy
    {
        /// <summary>
        /// Created on first read of Instance and reused afterwards.
        /// </summary>
        private static AppProxy _instance;

        // Proxyを用意しておくことでコードを簡略化する。
        public GameProxy gameProxy = new GameProxy();
        /// <summary>
        /// Each proxy is built by a field initializer, so all of them exist as soon as the shared
        /// instance is constructed. Every caller that reads these fields gets the same proxy
        /// objects.
        /// </summary>
        public UserProxy userProxy = new UserProxy();
        public BattleProxy battleProxy = new BattleProxy();
        public FayeProxy fayeProxy = new FayeProxy();
        public MatchingProxy matchingProxy = new MatchingProxy();
        public UnitProxy unitProxy = new UnitProxy();
        public PlayerProxy playerProxy = new PlayerProxy();
        public EnhancementProxy enhancementProxy = new EnhancementProxy();
        public InventoryProxy inventoryProxy = new InventoryProxy();
        public DebugProxy debugProxy = new DebugProxy();
        public EvoloveProxy evolveProxy = new EvoloveProxy();
        public QuestProxy questProxy = new QuestProxy();
        public ShopProxy shopProxy = new ShopProxy();
        public StoryProxy storyProxy = new StoryProxy();
        public GachaProxy gachaProxy = new GachaProxy();
        public PresentBoxProxy presentBoxProxy = new PresentBoxProxy();
        public PaymentShopProxy paymentShopProxy = new PaymentShopProxy();
        public GroupChatProxy groupChatProxy = new GroupChatProxy();
        public GardenProxy gardenProxy = new GardenProxy();
        public AreaProxy areaProxy = new AreaProxy();
        public MessageProxy messageProxy = new MessageProxy();
        public PartyProxy partyProxy = new PartyProxy();
        public KeyRingProxy keyRingProxy = new KeyRingProxy();
        public TowerProxy towerProxy = new TowerProxy();
        public TutorialProxy tutorialProxy = new TutorialProxy();
        public RankingProxy rankingProxy = new RankingProxy();
        public EventProxy eventProxy = new EventProxy();
        public GuildProxy guildProxy = new GuildProxy();
        public SpeedRunProxy speedRunProxy = new SpeedRunProxy();
        public AvatarProxy avatarProxy = new AvatarProxy();
        public BingoProxy bingoProxy = new BingoProxy();
        public HuntingProxy huntingProxy = new HuntingProxy();
        public BlockProxy blockProxy = new BlockProxy();
        public TanabataProxy tanabataProxy = new TanabataProxy();
        public SpiritRankingProxy spiritRankingProxy = new SpiritRankingProxy();
        public ShikihimeVoteProxy shikihimeVoteProxy = new ShikihimeVoteProxy();
        public GuildRankingProxy guildRankingProxy = new GuildRankingProxy();
        public SubStoryProxy subStoryProxy = new SubStoryProxy();
        public TitleProxy titleProxy = new TitleProxy();
        public EmblemProxy emblemProxy = new EmblemProxy();
        public ScratchProxy scaratchProxy = new ScratchProxy();


        /// <summary>
        /// Private, so Instance is the only way to obtain an AppProxy, and no second set of proxies
        /// can be created.
        /// </summary>
        private AppProxy()
        {
        }

        public static AppProxy Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AppProxy();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Only use in the Battle.
        /// </summary>
        public IRealtimeBattleProxy realtimeBattleProxy
        {
            // Returns the same object as fayeProxy, typed as IRealtimeBattleProxy, so battle code
            // sees only that interface's members while sharing fayeProxy's state.
            get { return fayeProxy; }
        }
    }
}
