using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mk.Common {
    /** A store product: a hero, a skill or a boost, with its gold and BP prices (JSON). */
    public class MkDbProduct {
        public enum MkDbItemType { Character, Skill, Boost }

        /** What a product costs at one time */
        public class Price {
            public Price(int gold, int silver) {
                Gold = gold;
                Silver = silver;
            }

            public int Gold { get; private set; }
            /** BP */
            public int Silver { get; private set; }
            public bool IsFree { get { return Gold == 0 && Silver == 0; } }
            public bool HasPriceGold { get { return Gold > 0; } }
            public bool HasPriceSilver { get { return Silver > 0; } }

            public override string ToString() {
                return Gold + " gold " + Silver + " BP";
            }
        }

        public string ProductId { get; set; }
        public MkDbItemType ItemType { get; set; }
        public int Gold { get; set; }
        public int Silver { get; set; }
        /** Free of charge from TFreeStart until TFreeEnd */
        public long TFreeStart { get; set; }
        public long TFreeEnd { get; set; }
        /** How long an item bought lasts, 0 for ever */
        public long ExpirationDurationMs { get; set; }
        public bool Hidden { get; set; }

        public bool IsHidden() {
            return Hidden;
        }

        public long GetExpirationDurationMs() {
            return ExpirationDurationMs;
        }

        public Price GetPrice(long tNow) {
            return tNow >= TFreeStart && tNow < TFreeEnd ? new Price(0, 0) : new Price(Gold, Silver);
        }

        /** The time prices are taken at: the game's start, else now */
        public static long GetTPrice(MkDbGame gameInfo) {
            return gameInfo != null ? gameInfo.TGameStart : MkLogin.GetServerTNow();
        }

        public static Dictionary<string, MkDbProduct> CreateByProductId(IEnumerable<MkDbProduct> products, Dictionary<string, MkDbProduct> byProductId) {
            foreach (MkDbProduct product in products) {
                byProductId[product.ProductId] = product;
            }
            return byProductId;
        }

        public override string ToString() {
            return "MkDbProduct " + ProductId + " " + ItemType + " " + Gold + "g " + Silver + "BP";
        }
    }
}
