/*
 * Carries a depreciation request, which names an asset subhead and a percentage rate. It also
 * defines the computed result row, with opening balance, additions, deductions, depreciation
 * amount and balances before and after.
 */
namespace BILLING.API.Modules.Accounts.Models
{
    public class DepreciationDataViewModel
    {
      
        /// <summary>
        /// Holds the asset subhead's ID as text, which the controller matches against each master
        /// row's ID.
        /// </summary>
        public string AssetsSubHead { get; set; }
      
        public decimal? RateofDepreciation { get; set; }
      
    }

    public class DepreciationofAssets
    {
        public string AssetsSubHead { get; set; }
        public string AssetsMajorHead { get; set; }     
        public decimal? OpeningBalance { get; set; }
        public decimal? Additions { get; set; }
        public decimal? Deductions { get; set; }
        public decimal? RateofDepreciation { get; set; }
        public decimal? DepreciationAmount { get; set; }    
        public decimal? BalanceBeforeDepreciation { get; set; }
        public decimal? BalanceAfterDepreciation { get; set; }
    }
}
