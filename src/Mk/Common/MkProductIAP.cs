/*
 * Describes a store gold pack with its gold, bonus and silver amounts read from a JSON file, plus
 * store-side price and availability fields that the JSON never fills. The static list is parsed on
 * first access and the same list is returned afterwards.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mk.Common {
    /** A real-money gold pack of the platform store; the packs are in Data/products.json ("GoldProducts"), the store fills in price and availability. */
    public class MkProductIAP {
        private static List<MkProductIAP> allGoldProducts;

        /// <summary>
        /// Reads the file only while the cached list is null; a missing file throws from this
        /// getter, and so does a missing GoldProducts key, because the lookup then yields null.
        /// </summary>
        public static IList<MkProductIAP> AllGoldProducts {
            get {
                if (allGoldProducts == null) {
                    JObject data = JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Data", "products.json")));
                    allGoldProducts = data["GoldProducts"].ToObject<List<MkProductIAP>>();
                }
                return allGoldProducts;
            }
        }

        public string ProductId { get; set; }
        public string Name { get; set; }
        public int Gold { get; set; }
        public int Bonus { get; set; }
        public int Silver { get; set; }
        /// <summary>
        /// Json.NET skips these five properties in both directions, so they start empty or zero and
        /// must be set after loading.
        /// </summary>
        [JsonIgnore] public string LocalizedPrice { get; set; }
        [JsonIgnore] public string ISOCurrencyCode { get; set; }
        [JsonIgnore] public decimal NominalPrice { get; set; }
        [JsonIgnore] public bool IsAvailableToPurchase { get; set; }
        [JsonIgnore] public bool IsLocalized { get; set; }

        public override string ToString() {
            return "MkProductIAP " + ProductId + " " + Gold + "+" + Bonus;
        }
    }
}
