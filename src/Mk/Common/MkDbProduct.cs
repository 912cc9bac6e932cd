using System.Collections.Generic;
using System.Linq;
using Gve;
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

        /** One thing buying the product gives (JSON) */
        public class InventoryItem {
            public ItemId Id { get; set; }
        }

        /** A skill by number or a hero by name, as the game data has them (JSON) */
        public class ItemId {
            public int SkillNumber { get; set; }
            public string UnityName { get; set; }

            [JsonIgnore]
            public MkGameObject GameObject {
                get { return SkillNumber != 0 ? (MkGameObject)GveDb.FindSkill(SkillNumber) : GveDb.FindCharacter(UnityName); }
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
        public List<InventoryItem> Inventory { get; set; } = new List<InventoryItem>();

        public bool IsHidden() {
            return Hidden;
        }

        /** The hero a Character product gives */
        public MkCharacter GetBaseCharacter() {
            return Inventory.Select(x => x.Id.GameObject).OfType<MkCharacter>().FirstOrDefault();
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
