/*
 * Builds the list of characters that can be voted for and gives it to the scroll view. Initialize
 * first appends hand-made masters for characters that are absent from MasterVO, then every
 * MasterVO master. It sorts everything by reading, then moves a fixed set of appearance codes to
 * the end and drops two of them. makeNPCList and mekeNPC only build those extra entries.
 */
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.UI;
using Jalriren.VO;
using UnityEngine;

namespace Scenes.Event {
    public class ShikihimeVoteWindow : WindowBase {

        [SerializeField] ShikihimeScrollView _scrollView;

        //投票できる式姫リスト
        private List<ShikihimeMasterVO> addOtherCharList = new List<ShikihimeMasterVO>();
        
        public void Initialize() {


            // Until OrderBy replaces it with a new sorted list, viewList is the field itself, so
            // the hand-made and master entries are stored in addOtherCharList.
            var viewList = addOtherCharList;

            //アプリに存在しないキャラクターのマスター作成追加
            makeNPCList();

            //全員分追加
            MasterVO.Instance.ShikihimeMasterVOs.ForEach(master =>
            {
                viewList.Add(master);
            });

            //リストをその読みによって並び替える
            viewList = viewList.OrderBy(a =>a.ruby).ToList();

            //特定式姫を前に持ってくる
            List<ShikihimeMasterVO> frontList = new List<ShikihimeMasterVO>(); //前に持ってくるリスト
            // Entries are collected in sorted order, so the moved ones keep their reading order at
            // the end. Among the hand-made entries only the one with code 1 is in this set; any
            // other match comes from MasterVO.
            foreach(var vo in viewList)
            {

                if (vo.appearance_code == 1 ||      //麒麟
                    vo.appearance_code == 901 ||    //犬神
                    vo.appearance_code == 902 ||    //玄武
                    vo.appearance_code == 904 ||    //朱雀
                    vo.appearance_code == 906 ||    //騰蛇
                    vo.appearance_code == 908 ||    //村正
                    vo.appearance_code == 910 ||    //伊邪那岐
                    vo.appearance_code == 912 ||    //伊邪那美
                    vo.appearance_code == 914 ||    //くえびこ
                    vo.appearance_code == 923)      //金時
                {
                    frontList.Add(vo);
                }
            }

            //移動
            frontList.ForEach(vo =>
            {
                // Remove followed by Add puts each chosen entry at the end of the list.
                viewList.Remove(vo);

                // Codes 910 and 912 are removed and not added back, so they leave the list. The
                // hand-made entries use 100008 and 100007, so those stay.
                if(vo.appearance_code == 910 || vo.appearance_code == 912 ) //伊邪那岐、伊邪那美を追加しない
                {

                }
                else
                {
                    viewList.Add(vo);
                }

            });

            // Init is called with fixPos left at its default of true.
            _scrollView.Init(viewList);

        }


        #region Close
        /// <summary>
        /// ウィンドウを閉じる
        /// </summary>
        public void OnClickCloseButton()
        {
            // Plays the close animation; Dispose then destroys this prefab instance.
            AnimationClose();
        }

        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
        #endregion

        /// <summary>
        /// NPCとして存在する式姫を作成して
        /// メンバーに入れる
        /// </summary>
        private void makeNPCList()
        {
            // The codes are 926, 100001 to 100008, and 1. mekeNPC copies each code into
            // appearance_code, which the list item uses for the face icon and the decide window
            // sends as the vote target.
            addOtherCharList.Add(mekeNPC(926 , "天照" , "あまてらす", "あなたを照らしてもいいですか" , @"世界に太陽の光をもたらす式姫。素戔嗚の姉。
その姿は神話で語られるのみと伝えられていた。
彼女がいるところは必ず快晴となる。
超がつくほどのネガティブ思考で
何気ない一言でショックを受けて
すぐに岩戸に引きこもってしまう。
岩戸の中は過ごしやすいように空調完備らしい。
好きなものはわさびパフェ。"));
            addOtherCharList.Add(mekeNPC(100008, "伊邪那岐", "いざなぎ", "己（おれ）が何でも造ってやろう。", @"この世に大地を造り出したとされる国産みの式姫。
その姿は神話で語られるのみと伝えられていた。
戸の立て付けから本州国土まで
あらゆるものを造り出すことが出来る。
天探女の不調時にはメンテナンスをすることも。
好きなことは家の改築。"));
            addOtherCharList.Add(mekeNPC(100007, "伊邪那美", "いざなみ", "伊邪那岐！ねぇねぇ、今度は何を作るの？", @"伊邪那岐と共に大地を造り出したとされる国産みの式姫。
その姿は神話で語られるのみと伝えられていた。
自称「みんなのお母さん」。
母らしく面倒を見てくれることもあるが、 根が放任主義で気分屋な性格なので、コロッとやめてしまうことも。
心変わりが激しいように見えるが、彼女の中では筋が通っている……らしい。
対とされる伊邪那岐の事をとても慕っているが、
愛情表現の仕方が少々歪んでいるようだ。
特技は物を壊すこと。"));

            addOtherCharList.Add(mekeNPC(100002, "犬神", "いぬがみ", "あたしの前で、和を乱さないでね", @"主を富み、栄えさせると言われる犬神の式姫。
試すような発言が多いが、一度力を認めると、
以降は積極的に助けてくれるようになる。
好きな食べ物は「料理全般」
どんなものでも感謝を持って食し、
出されたものを残すことは絶対にない。"));
            addOtherCharList.Add(mekeNPC(100001, "麒麟", "きりん", "ご主人様を導くため、日々勉強です！", @"優れた王を補佐すると言われる瑞獣の式姫。
ご主人様を補佐するために知識を集めている。
愛読書は百科全書で、好きな食べ物は素麺。
薬味の知識も豊富なせいで、迷っている内に
素麺が乾いてしまうのが密かな悩みの種。"));
            addOtherCharList.Add(mekeNPC(100006, "玄武", "げんぶ", "ご主人様が盾、玄武が馳せ参じました", @"武人のような振る舞いで礼儀正しい式姫。
心配性が少々過剰な所もあるが、
どんな小さな傷も見逃さず丁寧に手当てする。
毎晩愛刀に一日のお礼を言って寝るのが
習慣なのだという。
好きなことは武器愛を語ること。"));
            addOtherCharList.Add(mekeNPC(100005, "朱雀", "すざく", "私の言うことが聞けないの？", @"凛としていて、高貴な雰囲気が漂う式姫。
空からの偵察が得意で、
飛んでる姿はまさしく優美そのものである。
辛い物が好きで、
常に特製唐辛子粉を持ち歩いている。"));
            addOtherCharList.Add(mekeNPC(100004, "騰蛇", "とうだ", "ほかほかのお饅頭……食べたいな……", @"落ち着いていて、物静かな蛇神の式姫。
あまり感情を表に出さないが、
嬉しい時は目の色が変わるらしい。
大好物である饅頭をみつけると、
目にも止まらぬ速さでかぶりつく。
狭い所と暖かい所が好き。"));
            addOtherCharList.Add(mekeNPC(100003, "村正", "むらまさ", "背後には用心しいや", @"妖刀『村正』に宿った付喪神の式姫。
沢山の人斬りの逸話を持つが故に
妖刀と呼ばれているが、本人にその気はなく、
主の命を受けて斬っているだけである。
三日月や童子切とは旧知の悪友であり、
晩酌をしている姿がよく目撃されている。"));
            addOtherCharList.Add(mekeNPC(1, "芙蓉", "ふよう", "良かった……呼びかけに応じてくれて", @"主人公を江戸時代へ呼び寄せた少女。
妖（あやかし）であるタンコを友に持ち、
また常人には見えぬものが見える、
「渾天（こんてん）の目」を持つ異能者である。
禁忌を犯してまで主人公を呼び寄せた理由は、
まだ明らかにされていない。"));
        }

        /// <summary>
        /// Only code, appearance_code, name, reading, message and description are filled. Other
        /// fields keep their defaults, including face_scene_image_path, which SetData loads.
        /// </summary>
        private ShikihimeMasterVO mekeNPC(int code, string name, string ruby, string message, string description)
        {
            var npcVO = new ShikihimeMasterVO();
            npcVO.code = code;
            npcVO.appearance_code = code;
            npcVO.name = name;
            npcVO.ruby = ruby;
            npcVO.full_message = message;
            npcVO.full_description = description;
            return npcVO;
        }
    }


}
