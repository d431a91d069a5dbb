/*
 * Changes the session's cost factor for one item category, either multiplying the current factor
 * or replacing it.
 */
using UnityEngine;

public class ModifyItemCategoryCost : MonoBehaviour
{
    [Tooltip("New factor to apply to the category")]
    [SerializeField]
    protected ItemOnSale.Category category = ItemOnSale.Category.Supplies;
    [Tooltip("New factor to apply to the category")]
    [SerializeField]
    protected float factor = 1;
    [Tooltip("Should the factor be applied to the current (true), or just overwrite (false)?")]
    [SerializeField]
    protected bool incremental = true;

    public void ApplyCost()
    {
        if(GameSessionManager.instanceAvailable)
        {
            GameSessionManager manager = GameSessionManager.instance;
            // Example: with the current factor at 0.8 and `factor` 0.5, incremental mode sets 0.4,
            // so repeated calls compound. Overwrite mode sets 0.5.
            float f = 1;
            if (incremental)
                f = manager.CostFactorForItemCategory(category);

            manager.ModifyCostFactorForCategory(category, factor * f);
        }
    }
}
