/*
 * While active, responds to each tilemapChanged event by building a tilemap whose ground,
 * ground-top and hazard slots all hold the generator's current hazard blocks, then hands it to the
 * generator. Walkable tiles therefore use hazard pieces, while pickables and the background sprite
 * carry over. Activate subscribes and Deactivate unsubscribes.
 */
using UnityEngine;

public class CharacterSpecialityAllLava : CharacterSpeciality
{
    private Tilemap lavaTilemap;

    protected override void Awake()
    {
        base.Awake();
        // ONLY CREATE A SINGLE TILEMAP WHICH LOOKS LIKE LAVA
        // Tiles and positions etc are the same, only visuals are different
        lavaTilemap = gameObject.AddComponent<Tilemap>();
    }

    public override void Activate()
    {
        base.Activate();
        JSONLevelGenerator.instance.tilemapChanged += TilemapChangedCallback;
        


    }

    public override void Deactivate()
    {
        base.Deactivate();
        JSONLevelGenerator.instance.tilemapChanged -= TilemapChangedCallback;
    }

    public void TilemapChangedCallback()
    {
        CreateTilemap();
        JSONLevelGenerator.instance.tilemap = lavaTilemap;
    }

    private void CreateTilemap()
    {
        // Read from the generator's tilemap before it is replaced two lines up in the callback, so
        // the pieces come from the level's own set.
        GameObject[] hazardBlocks = JSONLevelGenerator.instance.tilemap.hazardVariations;
        GameObject[] hazardFillerBlocks = JSONLevelGenerator.instance.tilemap.hazardFillerVariations;
        lavaTilemap.hazardVariations = hazardBlocks;
        lavaTilemap.groundVariations = hazardBlocks;
        lavaTilemap.groundTopVariations = hazardBlocks;
        lavaTilemap.fillerVariations = hazardFillerBlocks;
        lavaTilemap.hazardFillerVariations = hazardFillerBlocks;
        lavaTilemap.pickableVariations = JSONLevelGenerator.instance.tilemap.pickableVariations;
        lavaTilemap.backgroundSprite = JSONLevelGenerator.instance.tilemap.backgroundSprite;
    }
    
}
