/*
 * While active, swaps the level generator's tilemap for the assigned discoTilemap on each
 * tilemapChanged event; Activate subscribes and Deactivate unsubscribes.
 */
using UnityEngine;

public class CharacterSpecialityDiscoTiles : CharacterSpeciality {

    public Tilemap discoTilemap;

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
        JSONLevelGenerator.instance.tilemap = discoTilemap;
    }

}
