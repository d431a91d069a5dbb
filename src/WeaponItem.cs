/*
 * Weapon pickup taken by interaction rather than by touch. The trigger handler is overridden to do
 * nothing, and UseByPlayer assigns the weapon to the needed players and destroys the pickup. Start
 * finds the WeaponItemOnSale on the spawned model and shows its sprite. AssignToPlayer adds that
 * weapon to the inventory found by player ID.
 */
using GARNOVO;
using UnityEngine;
using UnityEngine.UI;

public class WeaponItem : PickableItem, IPlayerInteractable
{
    [Tooltip("Overriden to show the weapon appearance")]
    [SerializeField]
    protected SpriteRenderer weaponSpriteRenderer = null;

    protected WeaponItemOnSale weaponItemOnSale = null; 
    [SerializeField]
    protected Image weaponImage = null;

    protected override void OnTriggerEnter2D(Collider2D other)
    {
       
    }

    protected override void Start()
    {
        base.Start();
        if (weaponItemOnSale == null)
        {
            // Start runs after OnEnable, so the model spawned by the base class exists by now
            // whenever itemPrefab is set.
            weaponItemOnSale = item.GetComponentInChildren<WeaponItemOnSale>();
            if (weaponItemOnSale != null && weaponSpriteRenderer != null)
            {
                weaponSpriteRenderer.sprite = weaponItemOnSale.itemSprite;
            }
        }

        if (weaponImage != null)
        {
            weaponImage.sprite = weaponItemOnSale.itemSprite;
        }
    }

    public override void AssignToPlayer(PlayerActionManager player)
    {
        if (player == null || item == null)
        {
            return;
        }

        if (weaponItemOnSale == null)
        {
            // Looked up again here when Start has not filled it yet.
            weaponItemOnSale = item.GetComponentInChildren<WeaponItemOnSale>();
        }

        CharacterInventory inventory = CharacterInventory.InventoryForPlayerID(player.playerID);
        if (inventory != null)
        {            
            inventory.AddWeaponItem(weaponItemOnSale, true);
        }        
    }

    public bool UseByPlayer(PlayerActionManager player)
    {
        AssignToPlayersNeeded(player);

        DestroyItem();

        return true;
    }

    public override string GetMessageName()
    {
        return GetDescriptiveName();
    }
}
