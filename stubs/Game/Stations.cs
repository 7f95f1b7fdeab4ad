// Stands in for the game's furnace and cauldron: the cooking stations hold InventoryItem entries
// (the first one is cooking) and how far that item has cooked, 0..1.
using System.Collections.Generic;
using UnityEngine;

public abstract class CookingStation : MonoBehaviour
{
    public List<InventoryItem> items = new List<InventoryItem>();
    public float progress;
}

public class Furnace : CookingStation { }

public class Cauldron : CookingStation { }
