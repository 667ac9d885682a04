using Galvira.Crypto;
using Galvira.Interweb;


namespace Galvira.AppBase
   {
   //=======================================================================
   // Interface: IAppLicenseShop
   //=======================================================================
   /// <summary>
   /// Application License Shop interface. A stateless stand-alone class
   /// used by AppLicenseFeature instances to download pricing and display
   /// purchase page for specific SKUs.
   /// </summary>
   public interface IAppLicenseShop
      {
      /// <summary>
      /// The text to display for the shop link button.
      /// </summary>
      string  ShopLinkText {get;}

      /// <summary>
      /// Start the purchase process of a license feature by launching
      /// the shopping web page.
      /// </summary>
      /// <param name="aFeature">
      /// The license feature instance containing the SKU.
      /// </param>
      /// <returns>
      /// True if displayed, else false.
      /// </returns>
      bool  StartPurchase(AppLicenseFeature aFeature);

      }//end interface

   //=======================================================================
   // Class: AppLicenseShopMyCommerce
   //=======================================================================
   /// <summary>
   /// License feature shop implementation for MyCommerce.
   /// </summary>
   public class AppLicenseShopMyCommerce : IAppLicenseShop
      {
      //=== Properties =======================================================

      /// <summary>
      /// The text to display for the shop link button.
      /// </summary>
      public string ShopLinkText
         {
         get {return  "Bei MyCommerce kaufen ...";}
         }//end property

      //=== Methods ==========================================================

      /// <summary>
      /// Start the purchase process of a license feature by launching
      /// the shopping web page.
      /// </summary>
      /// <param name="aFeature">
      /// The license feature instance containing the SKU.
      /// </param>
      /// <returns>
      /// True if displayed, else false.
      /// </returns>
      public bool StartPurchase(AppLicenseFeature aFeature)
         {
         // Without a SKU there is no product to put in the cart, so no page is opened.
         if (string.IsNullOrEmpty(aFeature.SKU))
            return  false;

         UrlQueryParams aParms = new UrlQueryParams();
         aParms.Add("vendorid", "<VENDOR_ID>");
         // The SKU goes into the parameter name, and the value is the quantity of one.
         aParms.Add("PRODUCT[" + aFeature.SKU + "]", "1");
         aParms.Add("languageid", "2");        // Shop UI Lang: 2=German, 4=English
         aParms.Add("currency", "EUR");        // Should always be Euro
                                               // Pricing determined by Shop vendor account.
         if (!string.IsNullOrEmpty(aFeature.DiscountCode))
            {
            // Give Customer chance to enter a Coupon next to the Product(s)
            aParms.Add("COUPON1", aFeature.DiscountCode);
            // The coupon is passed in COUPON1 and the hidecoupon flag is set, so the customer does
            // not have to type the discount code.
            aParms.Add("hidecoupon", "1");
            }

         // The returned value is whatever LaunchWebPage reports, so false can also mean the
         // browser could not be started.
         string  sShopURI = "https://order.shareit.com/cart/new?" + aParms;

         // Launch the shop web page in a browser
         return  App.Singleton.LaunchWebPage(sShopURI);
         }//end method

      }//end class

    }//end namespace
