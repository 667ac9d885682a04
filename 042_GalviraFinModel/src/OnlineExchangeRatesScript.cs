namespace Galvira.FinModel
{
    /// <summary>
    /// Script to download the latest exchange rates.
    /// </summary>
    public class OnlineExchangeRatesScript : OnlineScript
    {
        //-----------------------------------------------------------------construction

        public OnlineExchangeRatesScript(Model aModel)
            : base(aModel)
        {
            Title = Txt.Get("OnlineExchangeRatesScript_Title");
        }

        /// <summary>
        /// Run the script.
        /// </summary>
        protected override void Run()
        {
            // Every known provider is queried.
            DownloadExchangeRates(ExchangeRateProviders.AllProviders);
        }
    }
}
