/*
 * Main panel for the skill tree mode. Create adds it to a game object, sets up the skill info
 * panel and the tree controller, and gives the controller OnSelectSkill as its selection callback.
 * Every frame, Update asks the store to check its products and compares the version of the
 * inventory and product snapshots with the ones last used. When products exist and either snapshot
 * changed, RefreshProducts rebuilds the set of owned skills, sets each tree node's state and
 * pushes the current selection to the info panel. Showing and hiding pass through to the tree
 * controller.
 */
using System.Collections.Generic;
using System.Linq;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.GveInterface;
using Mk.Common.Gve;
using Mk.Common.Json;
using Mk.Common.Server;
using UnityEngine;

public class GveUI_PanelSkillTree : GveUI_StartGame.MainPanel {
    public const bool DbgEnablePurchaseAnything = false;
    
    private static readonly MkLog log = new MkLog(typeof(GveUI_PanelSkillTree));

    /// <summary>
    /// Holds the product ids of owned items whose product is a skill. It is cleared and rebuilt on
    /// each refresh.
    /// </summary>
    private HashSet<string> ownedSkillProductIds = new HashSet<string>();
    private Dictionary<string, MkDbProduct> productsByProductId = new Dictionary<string, MkDbProduct>();
    private GameObject panelSkillTree;
    private GveSkillTreeController skillTreeController;
    private GveUI_PanelSkillInfo skillInfo;
    private MkCloudSync<MkDbItem> itemInventory;
    private MkCloudSync<MkDbProduct> products;
    
    public static GveUI_PanelSkillTree Create(GveUI_StartGame playController, GameObject gameObject) {
        var self = gameObject.AddComponent<GveUI_PanelSkillTree>();
        self.Init(playController);
        return self;
    }

    public override bool IsSupportedUIMode(GveUI_StartGame.PlayUIMode mode) {
        return mode == GveUI_StartGame.PlayUIMode.SkillTree;
    }

    private void Init(GveUI_StartGame playController) {
        this.playController = playController;
        this.skillInfo = GveUI_PanelSkillInfo.Init(GveUtil.FindChild(gameObject, "PanelSkillInfo"), null, OnPurchaseDialogClosed);
        this.panelSkillTree = GveUtil.FindChild(gameObject, "PanelSkillTree");
        this.skillTreeController = GveSkillTreeController.Create(playController.GetCanvas(), panelSkillTree, OnSelectSkill);
    }

    private void Update() {
        MkStore.CheckStoreProductsSilent();
        var itemInventory = MkStore.GetItemInventorySnapshot();
        var products = MkStore.GetProductSnapshot();
        // A snapshot is dirty when it is present and either none was stored before or its version
        // differs. A refresh also needs products, so an inventory change alone waits until
        // products arrive.
        var dirtyItems = itemInventory != null && (this.itemInventory == null || this.itemInventory.Version != itemInventory.Version);
        var dirtyProducts = products != null && (this.products == null || this.products.Version != products.Version);
        if (products != null) {
            if (dirtyItems || dirtyProducts) {
                RefreshProducts(products, itemInventory);
            }
        }
    }

    private void RefreshProducts(MkCloudSync<MkDbProduct> newProducts, MkCloudSync<MkDbItem> newItemInventory) {
        // The elapsed time is only used for the debug log at the end.
        var t00 = MkUtil.TimeElapsedMs;
        
        this.products = newProducts;
        this.itemInventory = newItemInventory;

        // Rebuilds the lookup from the new product data so that owned items and skill numbers
        // resolve against the latest list.
        productsByProductId = MkDbProduct.CreateByProductId(newProducts.Data, new Dictionary<string, MkDbProduct>());
        ownedSkillProductIds.Clear();
        if (this.itemInventory != null) {
            foreach(var ownedItem in this.itemInventory.Data) {
                try {
                    // An owned item whose product id is missing from the product list is logged
                    // and skipped, and does not stop the refresh.
                    var product = productsByProductId[ownedItem.ProductId];
                    if (product.ItemType == MkDbProduct.MkDbItemType.Skill) {
                        ownedSkillProductIds.Add(product.ProductId);
                    }
                } catch (System.Collections.Generic.KeyNotFoundException) {
                    log.Error("RefreshProducts no product for ownedItem ", ownedItem);
                }
            }
        }
        // Each node becomes Acquired if its product is owned. It becomes Available if a connected
        // skill is owned, or if it is the first skill once an inventory exists. Otherwise it is
        // Disabled. For example, owning only the first skill makes that node Acquired and its
        // direct neighbours Available.
        foreach(var skill in skillTreeController.AllSkills) {
            if (ownedSkillProductIds.Contains(MkSkill.GetProductId(skill.SkillNumber))) {
                skill.SetState(GveSkillTreeData.GveSkillState.Acquired);
            } else {
                var hasAttached = false;
                foreach(var neighbor in skill.ConnectedSkills) {
                    if (ownedSkillProductIds.Contains(MkSkill.GetProductId(neighbor.SkillNumber))) {
                        hasAttached = true;
                        break;
                    }
                }
                // base node is always unlocked
                if (!hasAttached && itemInventory != null && skill.SkillNumber == GveSkillTree.FirstSkillNumber) {
                    hasAttached = true;
                }
                skill.SetState(hasAttached ? GveSkillTreeData.GveSkillState.Available : GveSkillTreeData.GveSkillState.Disabled);
            }
        }
        skillTreeController.UpdateGraph();
        // Until the first skill is owned, selection is moved to the first node. If no node has
        // that number, FirstOrDefault gives null, and the info panel is then hidden.
        if (!ownedSkillProductIds.Contains(GveSkillTreeController.FirstSkillProductId)) {
            skillTreeController.SetSelectedSkill(skillTreeController.AllSkills.FirstOrDefault(x => x.SkillNumber == GveSkillTree.FirstSkillNumber));
        }
        // The info panel is updated even when the selection did not change, so price and state
        // match the new data.
        OnSelectSkill(skillTreeController.CurrentSelection);

        var t05 = MkUtil.TimeElapsedMs;
        log.Debug("RefreshProducts owned skills ", ownedSkillProductIds.Count, " done in ", t05 - t00, " ms");
    }

    private MkGameObject GetOwnedSkillBySkillNumber(int skillNumber) {
       return null;
    }

    private MkDbProduct GetProductBySkillNumber(int skillNumber) {
        try {
            // Returns null, after logging, when no product matches the skill's product id.
            return productsByProductId[MkSkill.GetProductId(skillNumber)];
        } catch (System.Collections.Generic.KeyNotFoundException) {
            log.Error("GetProductBySkillNumber no match for #", skillNumber, " in ", products);
            return null;
        }
    }

    private void OnSelectSkill(GveSkillTree.GveSkill skill) {
        if (skill == null) {
            skillInfo.gameObject.SetActive(false);
        } else {
            // Owned skills get a null product, so the info panel has no price to offer for them.
            if (ownedSkillProductIds.Contains(MkSkill.GetProductId(skill.SkillNumber))) {
                skillInfo.SetSkill(skill, null);
            } else {
                var product = GetProductBySkillNumber(skill.SkillNumber);
                skillInfo.SetSkill(skill, product);
            }
            skillInfo.gameObject.SetActive(true);
        }
    }

    private void OnPurchaseDialogClosed(bool isOk) {
    }

    protected override void DoShow(GveUI_StartGame.PlayUIMode newMode) {
        // The controller is set only by Init, so before that, showing and hiding do nothing.
        if (skillTreeController != null) {
            skillTreeController.Show();
            playController.DialogHint.TriggerHint(GveHint.SkillTreeIntro2, null);
            playController.DialogHint.TriggerHint(GveHint.SkillTreeIntro1, null);
        }
    }

    protected override void DoHide() {
        if (skillTreeController != null) {
            skillTreeController.Hide();
        }
    }
    
}
