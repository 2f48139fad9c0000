/*
 * A pickup on a grid cell. Once spawned with a loot type, it shows that type's texture, rolls a
 * random item for weapon, ammo and equipment types, and flashes an outline. Collect gives the
 * contents to a cop: rebel points go to the battle, and items go into the cop's inventory after
 * clashing guns or held copies are removed. The pickup then returns to the unspawned None state
 * and hides. CanCollect gates pickups on six item slots, and UpdateVisibility reports when a
 * spawned pickup comes into view.
 */
using UnityEngine;

public class TacticsHordeLoot : TacticsObject
{
    public static readonly Color OutlineColor = new Color(0.675f, 0.17f, 0.17f);

    [SerializeField]
    private Texture2D[] LootTextures;

    private TacticsItem item;
    private HordeLootTypes lootType;
    private Material material;

    public CellData Cell
    {
        get
        {
            return Battle.grid.GetCellBy2DCoords(GridX, GridY);
        }
    }

    public TacticsHordeLootData Data { get; private set; }

    public override bool CanBePickedUp 
    { 
        get 
        { 
            return false; 
        }
    }

    public bool IsSpawned
    {
        get
        {
            return lootType != HordeLootTypes.None;
        }
    }

    public Vector3 Center
    {
        get
        {
            return Renderers[0].bounds.center;
        }
    }

    /// <summary>
    /// Empty while unspawned; rebel points carry no item and so use a localized points text.
    /// </summary>
    public override string Name
    {
        get
        {
            if (!IsSpawned)
                return "";

            if (item != null)
            {
                return TacticsItemsExtensions.GetName(item.Item);
            }
            
            return TextDatabase.Localize("PointsAvailable");
        }
    }

    public void Initialize(TacticsHordeLootData data, Battle battle)
    {
        base.Initialize(battle);

        Data = data;
        GridX = data.X;
        GridY = data.Y;

        // Reading Renderer.material gives this renderer its own material instance, so Spawn's
        // retexturing affects only this pickup.
        material = Renderers[0].material;
        Renderers[0].material = material;
    }

    public void Spawn(HordeLootTypes lootType)
    {
        // Texture i belongs to the loot type whose enum value is i + 1, so LootTextures must
        // follow HordeLootTypes order.
        material.mainTexture = LootTextures[(int)lootType - 1];
        this.lootType = lootType;

        switch (lootType)
        {
            case HordeLootTypes.Weapon:
                item = GetRandomGun();
                break;

            case HordeLootTypes.Ammo:
                item = GetRandomAmmo();
                break;

            case HordeLootTypes.Equipment:
                item = GetRandomEquipment();
                break;

            // Rebel points set no item; CanCollect and Collect test the loot type before reading
            // item.
            case HordeLootTypes.RebelPoints:
                break;

            default:
                throw new System.Exception($"invalid loot type: {lootType}");
        }

        IsVisible = true;
        StartCoroutine(ShowBlinkingOutline(OutlineColor));
    }

    /// <summary>
    /// GetRandom gets four weights, and the index it returns picks the gun, which is then loaded.
    /// GetRandomAmmo uses the same four weights, so each ammo type turns up as often as its gun.
    /// </summary>
    private TacticsItem GetRandomGun()
    {
        var gun = new TacticsItem();
        var data = GameParametersDatabase.Instance;
        int pool = GameUtilities.GetRandom(new[]
        {
            data.HordeGlockChance,
            data.HordeRevolverChance,
            data.HordeRifleChance,
            data.HordeShotgunChance,
        });

        switch (pool)
        {
            case 0:
                gun.Item = TacticsItems.Glock;
                break;
            case 1:
                gun.Item = TacticsItems.Revolver;
                break;
            case 2:
                gun.Item = TacticsItems.Rifle;
                break;
            case 3:
                gun.Item = TacticsItems.Shotgun;
                break;
        }
        gun.LoadAmmunition();

        return gun;
    }

    private TacticsItem GetRandomAmmo()
    {
        var ammo = new TacticsItem();
        var data = GameParametersDatabase.Instance;
        int pool = GameUtilities.GetRandom(new[]
        {
            data.HordeGlockChance,
            data.HordeRevolverChance,
            data.HordeRifleChance,
            data.HordeShotgunChance,
        });

        switch (pool)
        {
            case 0:
                ammo.Item = TacticsItems.GlockClip;
                break;
            case 1:
                ammo.Item = TacticsItems.RevolverClip;
                break;
            case 2:
                ammo.Item = TacticsItems.RifleBullet;
                break;
            case 3:
                ammo.Item = TacticsItems.ShotgunBullet;
                break;
        }
        
        return ammo;
    }

    /// <summary>
    /// The six weights map by position to body armor, helmet, stun grenade, taser, big medkit and
    /// small medkit.
    /// </summary>
    private TacticsItem GetRandomEquipment()
    {
        var equip = new TacticsItem();
        var data = GameParametersDatabase.Instance;
        int pool = GameUtilities.GetRandom(new[]
        {
            data.HordeBodyArmorChance,
            data.HordeHelmetChance,
            data.HordeGrenadeChance,
            data.HordeTaserChance,
            data.HordeBigMedkitChance,
            data.HordeSmallMedkitChance
        });

        switch (pool)
        {
            case 0:
                equip.Item = TacticsItems.BodyArmor;
                break;
            case 1:
                equip.Item = TacticsItems.Helmet;
                break;
            case 2:
                equip.Item = TacticsItems.StunGrenade;
                break;
            case 3:
                equip.Item = TacticsItems.Taser;
                break;
            case 4:
                equip.Item = TacticsItems.MedKitBig;
                break;
            case 5:
                equip.Item = TacticsItems.MedKitSmall;
                break;
        }

        return equip;
    }

    /// <summary>
    /// Rebel points, armor, helmets and firearms can always be collected. Anything else needs fewer
    /// than six used slots or a copy of the same item already held.
    /// </summary>
    public bool CanCollect(Cop cop)
    {
        // If its rebel points, who cares
        if (lootType == HordeLootTypes.RebelPoints)
            return true;

        // Weapon/armor overrides others
        if (item.Item == TacticsItems.BodyArmor || item.Item == TacticsItems.Helmet)
            return true;
        if (item.Item.IsFirearm())
            return true;

        // Bullets are special
        if (item.Item.IsAmmunition())
        {
            if (cop.Items.GetItemSlotCount() < 6 ||
                cop.Items.Contains(item.Item))
                return true;
        }

        // Rest are fine as long as its less than whatever max items we have or we already have this in the list
        return cop.Items.GetItemSlotCount() < 6 ||
            cop.Items.Contains(item.Item);
    }

    /// <summary>
    /// Rebel points add a fixed 100 with an on-screen marker. For items, clashing guns and held
    /// copies are cleared first, then the item is added. The note is scheduled before item is
    /// cleared, so Name still returns the item's name. Rifles, shotguns and their rounds add two
    /// extra rounds, body armor sets two armor points, and firearms, tasers and helmets rerun
    /// SetupWeapons. An empty active weapon is reloaded after firearm or ammo pickups when the cop
    /// can reload.
    /// </summary>
    public void Collect(Cop cop)
    {
        if (lootType == HordeLootTypes.RebelPoints)
        {
            int amount = 100;
            UnitOverlayInfoManager.AddPointsMarker(cop, amount, PointsMarkerIcons.RebelPoints);
            cop.Battle.RebelPoints += amount;
        }
        else
        {
            ChangeCurrentFirearmToBulletIfOverriden(cop);
            DoStupidShit(cop);
            cop.Items.Add(item);

            // Note for player
            ShortNotesPanel.instance.ScheduleNote(string.Format(TextDatabase.Localize("TacticsLootCollected"), Name));

            // Add ghost bullets
            if (item.Item == TacticsItems.RifleBullet || item.Item == TacticsItems.Rifle)
            {
                cop.Items.Add(TacticsItems.RifleBullet);
                cop.Items.Add(TacticsItems.RifleBullet);
            }
            if (item.Item == TacticsItems.ShotgunBullet || item.Item == TacticsItems.Shotgun)
            {
                cop.Items.Add(TacticsItems.ShotgunBullet);
                cop.Items.Add(TacticsItems.ShotgunBullet);
            }

            if (item.Item == TacticsItems.BodyArmor)
            {
                cop.HasBodyArmor = true;
                cop.BodyArmorPoints = 2;
            }
            if (item.Item.IsFirearm() || item.Item == TacticsItems.Taser || item.Item == TacticsItems.Helmet)
            {
                cop.SetupWeapons();
            }
            if (item.Item.IsFirearm() || item.Item.IsAmmunition())
            {
                if (cop.CanReload && cop.ActiveWeapon.NumBulletsInGun == 0)
                {
                    cop.Reload();
                }
            }

            item = null;
        }
        
        // Both kinds of collection unspawn and hide the pickup and add to the phase's
        // HordeLootCount.
        lootType = HordeLootTypes.None;
        IsVisible = false;
        Battle.PhaseController.PlayerPhase.HordeLootCount++;
    }

    /// <summary>
    /// Rifle and shotgun share one slot, as do revolver and glock, so picking up one removes both
    /// guns of that pair. A gun the cop already held is paid out as ammo: three rounds for a rifle
    /// or shotgun, one clip for a revolver or glock. Collect then adds the new gun.
    /// </summary>
    private void ChangeCurrentFirearmToBulletIfOverriden(Cop cop)
    {
        if (!item.Item.IsFirearm())
        {
            return;
        }
        
        if (item.Item == TacticsItems.Rifle)
        {
            if (cop.Items.Contains(TacticsItems.Rifle))
            {
                cop.Items.Add(TacticsItems.RifleBullet);
                cop.Items.Add(TacticsItems.RifleBullet);
                cop.Items.Add(TacticsItems.RifleBullet);
            }
            cop.Items.RemoveAll(i => i.Item == TacticsItems.Rifle);
            cop.Items.RemoveAll(i => i.Item == TacticsItems.Shotgun);
        }
        else if (item.Item == TacticsItems.Shotgun)
        {
            if (cop.Items.Contains(TacticsItems.Shotgun))
            {
                cop.Items.Add(TacticsItems.ShotgunBullet);
                cop.Items.Add(TacticsItems.ShotgunBullet);
                cop.Items.Add(TacticsItems.ShotgunBullet);
            }
            cop.Items.RemoveAll(i => i.Item == TacticsItems.Rifle);
            cop.Items.RemoveAll(i => i.Item == TacticsItems.Shotgun);
        }
        else if (item.Item == TacticsItems.Revolver)
        {
            if (cop.Items.Contains(TacticsItems.Revolver))
            {
                cop.Items.Add(TacticsItems.RevolverClip);
            }
            cop.Items.RemoveAll(i => i.Item == TacticsItems.Revolver);
            cop.Items.RemoveAll(i => i.Item == TacticsItems.Glock);
        }
        else if (item.Item == TacticsItems.Glock)
        {
            if (cop.Items.Contains(TacticsItems.Glock))
            {
                cop.Items.Add(TacticsItems.GlockClip);
            }
            cop.Items.RemoveAll(i => i.Item == TacticsItems.Revolver);
            cop.Items.RemoveAll(i => i.Item == TacticsItems.Glock);
        }
    }

    /// <summary>
    /// Applies only to plain items the cop already holds. A baton, armor or helmet copy is removed,
    /// and any copy is removed when six or more slots are used, so Collect's Add replaces it
    /// instead of stacking. For a baton, armor or helmet both removals can run.
    /// </summary>
    private void DoStupidShit(Cop cop)
    {
        // Ammo or stackable never get replaced
        if (item.Item.IsFirearm() || item.Item.IsAmmunition() || item.Item.IsSpecialItem() || item.Item.IsStackable())
        {
            return;
        }

        // If we don't have this yet, this doesn't apply either
        if (!cop.Items.Contains(item.Item))
        {
            return;
        }

        if (item.Item == TacticsItems.Baton)
        {
            cop.Items.Remove(TacticsItems.Baton, false);
        }
        if (item.Item == TacticsItems.BodyArmor || item.Item == TacticsItems.Helmet)
        {
            cop.Items.Remove(item.Item, false);
        }
        if (cop.Items.GetItemSlotCount() >= 6)
        {
            cop.Items.Remove(item.Item, false);
        }
    }

    /// <summary>
    /// Returns true only when a spawned pickup goes from hidden to visible. An unspawned pickup,
    /// unchanged visibility or becoming hidden all return false, though IsVisible is still updated
    /// when the pickup becomes hidden.
    /// </summary>
    public bool UpdateVisibility()
    {
        if (!IsSpawned)
        {
            return false;
        }

        bool isVisible = Battle.Battleground.IsObjectVisible(this);

        if (IsVisible == isVisible)
        {
            return false;
        }
        else
        {
            IsVisible = isVisible;
            return IsVisible;
        }
    }
}
