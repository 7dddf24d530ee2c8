/*
 * Implements the in-app billing plugin's purchase verification hook for Android.
 */
namespace TELVERIX.Services
{
    using Plugin.InAppBilling.Abstractions;
    using System.Threading.Tasks;

    public class AndroidVerifyIAPPurchase : IInAppBillingVerifyPurchase
    {
        private const string Key1 = "LHHCHk@OCfjpijhF8v1C@PDG@@NB@P9@LHHCBfJB@PD@jiQwiV[qCuC8K7PjI7kCC45eT0Wtf.Qocyq8luHS5h2f@icffvq{`{GoofOPq1bX9UOytCsQnm6gSpuUHkhDhUV77hojT`ytDR7@tjCdXKKCfpsF*";

        private const string Key2 = "5iSxfSJO{Tskh6[CTea:FM1-L3oLaj{conTAzlQqUu{rFFninIXGvNDeJG@H{{A:`ZE@;COtlriQmQG@mRKsK-Nx[G3[K4ZrS[sp7JGECo6P7ea)maSrt[x[TPChwHeM5JF4zj[a3fhti[p0kVwc)1JgAIA6T1NUaFSs[WxPZaGkacl)";

        private const string Key3 = "WGewMbmIq4QsY[lDgZrHqh5N3rbMLyNE,0gmd77OHv,3ROgg(D`pRJGBRBA";

        /// <summary>
        /// Returns an already-completed task whose result is true, whatever signed data, signature,
        /// product id or transaction id is passed.
        /// </summary>
        public Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null)
        {
            return Task.FromResult(true);
        }
    }
}
