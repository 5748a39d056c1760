/*
 * Describes an item's labels, keywords, gender, charisma and the ways it can be obtained. The
 * constructor sets gender to Both, sets the required charisma to int.MinValue and allocates the
 * channel flags, so a new Tag always starts with a DistributionChannels object.
 */
using System;

namespace Cyvanix.Cobitto
{
    public class Tag
    {
        public string Semantics { get; set; }
        public string Keywords { get; set; }
        public string SearchKeywords { get; set; }
        public Gender Gender { get; set; }
        public int Charisma { get; set; }

        /// <summary>
        /// 入手条件・カリスマを取得するために必要なカリスマポイント
        /// </summary>
        public int CharismaRequiredToGet { get; set; }

        public DistributionChannels DistributionChannels { get; set; }

        public Tag()
        {
            Gender = Cyvanix.Cobitto.Gender.Both;
            // int.MinValue is below every other int, so any comparison of a charisma value with it
            // finds the requirement met.
            CharismaRequiredToGet = int.MinValue;
            DistributionChannels = new DistributionChannels();
        }
    }

    /// <summary>
    /// Eleven separate flags, all false by default; any number of them can be true at once.
    /// </summary>
    public class DistributionChannels
    {
        //入手条件
        //初期状態で含まれる
        public bool Starter { get; set; }
        //一般的な売り物である
        public bool Marketplace { get; set; }
        //地域ストアで発売される
        public bool LocalMarketplace { get; set; }
        //公式プレゼントである
        public bool OfficialGift { get; set; }
        //合成で生成できる
        public bool Composite { get; set; }
        //ランダムで出現する
        public bool Random { get; set; }
        //期間限定で配布する
        public bool DevelopersGame { get; set; }
        //現実配送
        public bool Realistic { get; set; }
        //チェックインによる解放
        public bool UnlockedByCheckedIn { get; set; }
        //クエストのクリアによって解放
        public bool UnlockedByQuestCompleted { get; set; }
        //カリスマで解放
        public bool UnlockedByCharisma { get; set; }
    }

}
