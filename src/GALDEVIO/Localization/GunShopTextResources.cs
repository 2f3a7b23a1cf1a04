/*
 * Plain holder of display strings for the gun shop screen: headings, stat labels, price and stock
 * states, purchase errors and the select, buy and exit prompts.
 */
namespace GALDEVIO.Localization
{
    public class GunShopTextResources
    {
        public string GunStoreText;
        public string ChamberSizeText;
        public string PowerText;
        public string AccurancyText;
        public string WeightText;
        public string FreeText;
        public string PrizeText;
        public string YouHaveText;
        public string AlreadyPurchasedText;
        public string OutOfStockText;
        public string NotEnoughMoneyText;
        public string SelectText;
        public string BuyText;
        public string ExitText;
    }
}
