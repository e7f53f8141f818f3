/*
 * Holds one asset sub-head's depreciation figures: sub-head and major head names, then rate,
 * opening balance, additions, amount and the balances before and after, all nullable decimals that
 * nothing here computes.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class DepreciationOfAsset
    {
        public int ID { get; set; }
        public string AssetsSubHead { get; set; }
        public string AssetsMajorHead { get; set; }
        public decimal? RateofDepreciation { get; set; }
        public decimal? OpeningBalance { get; set; }
        public decimal? Additions { get; set; }
        public decimal? DepreciationAmount { get; set; }
        public decimal? BalanceBeforeDepreciation { get; set; }
        public decimal? BalanceAfterDepreciation { get; set; }
    }
}
