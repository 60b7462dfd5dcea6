/*
 * Lets the user buy a pack of hearts. PurchaseInput shows a picker through Input.InputBox, maps
 * the chosen index to a product, a quantity and a price, and calls PurchaseItem for the store
 * purchase. The purchase is recorded with LocalLib.HeartBuy only after the store reports success,
 * and the quantity is then returned. Cancel, an unknown index or a failed purchase return -1.
 */
using System;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Local
{
    public class Purchase
    {
        /// <summary>
        /// Returns 10, 100 or 300 on success; Cancel leaves slot 3 null, so Count keeps its -1.
        /// </summary>
        public static async Task<int> PurchaseInput(Page Page0)
        {
            int Count = -1;
            string Payload = App.KeyMethod;
            string[] Result = new string[4];

            var PickerList1 = new System.Collections.Generic.List<string>();
            PickerList1.Add("10 Hearts ($1)");
            PickerList1.Add("100 Hearts ($9)");
            PickerList1.Add("300 Hearts ($25)");

            // Because every placeholder is empty, the three entries are hidden and only the
            // required picker shows, starting with nothing selected.
            Result = await Input.InputBox(Page0.Navigation, "Purchase Hearts", "", "", "", false, "", "", false, "", "", false, "Select the quantity", -1, true, PickerList1, App.ColorApp);

            if (Result[3] != null && Result[3] != "")
            {
                double AmountTotal;
                string ProductF;
                string Product;

                // The cases follow the order of PickerList1, so "1" is the second item: 100 hearts
                // for 9.
                switch (Result[3])
                {
                    case "0":

                        AmountTotal = 1;
                        Count = 10;
                        ProductF = "0";
                        Product = "weegy_heart_10a";

                        break;
                    case "1":

                        AmountTotal = 9;
                        Count = 100;
                        ProductF = "1";
                        Product = "weegy_heart_100a";

                        break;
                    case "2":

                        AmountTotal = 25;
                        Count = 300;
                        ProductF = "2";
                        Product = "weegy_heart_300a";

                        break;
                    default:
                        return -1;
                }

                //App Store purchase
                bool Result1 = await PurchaseItem(Product, Payload);

                if (Result1)
                {
                    // HeartBuy is awaited before Count is returned, but its outcome doesn't change
                    // the return value.
                    await LocalLib.HeartBuy(App.UserId, App.UserName, ProductF, Count, AmountTotal);
                }
                else
                {
                    return -1;
                }
            }

            return Count;
        }

        /// <summary>
        /// Returns true only if connecting succeeds, the purchase comes back in the Purchased state
        /// and, on platforms other than iOS, consuming it returns a non-null result. Any exception
        /// gives false, and the finally block disconnects on every one of these returns.
        /// </summary>
        public static async Task<bool> PurchaseItem(string ProductId, string Payload)
        {
            var Billing = CrossInAppBilling.Current;

            try
            {
                if (!await Billing.ConnectAsync(ItemType.InAppPurchase))
                    return false;

                var purchase0 = await Billing.PurchaseAsync(ProductId, Plugin.InAppBilling.Abstractions.ItemType.InAppPurchase, Payload);

                //Check if purchase was successful
                if (purchase0 == null)
                {
                    return false;
                }
                else
                {
                    //Purchased, check state
                    if (purchase0.State != Plugin.InAppBilling.Abstractions.PurchaseState.Purchased)
                    {
                        return false;
                    }
                }

                //iOS is automatically consumed
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return true;
                }

                //Android only - Consume
                var result = await CrossInAppBilling.Current.ConsumePurchaseAsync(purchase0.ProductId, purchase0.PurchaseToken);
                if (result == null)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                //You must always disconnect
                await Billing.DisconnectAsync();
            }
        }
    }
}
