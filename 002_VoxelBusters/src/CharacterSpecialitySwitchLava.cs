/*
 * After each create_level event while active, swaps the positions and scales of equal numbers of
 * randomly chosen ground and hazard blocks, so some ground takes hazard spots and the reverse.
 * CreateLevelCallback starts a coroutine that waits until the generator has finished and
 * tileContainer exists, then runs SwitchTiles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSpecialitySwitchLava : CharacterSpeciality
{
    private bool tilemapCreated;
    private Tilemap originalTilemap;
    public float changePercent = 0.1f;
    private List<WorldBlock> changedHazardBlocks = new List<WorldBlock>();
    private List<WorldBlock> changedGroundBlocks = new List<WorldBlock>();

    protected override void Awake()
    {
        base.Awake();
        // Clamped only here, so a value set later is not clamped; 1.5 becomes 1.
        changePercent = Mathf.Clamp(changePercent, 0f, 1f);
    }

    public override void Activate()
    {
        base.Activate();
        EventDelegateCreator.instance.GetEventDelegate("create_level").Register(CreateLevelCallback, -1);


    }

    public override void Deactivate()
    {
        base.Deactivate();
        EventDelegateCreator.instance.GetEventDelegate("create_level").Unregister(CreateLevelCallback);
    }

    private void CreateLevelCallback()
    {
        originalTilemap = JSONLevelGenerator.instance.tilemap;
        StartCoroutine(WaitLevelCreated());
    }

    private IEnumerator WaitLevelCreated()
    {
        while (JSONLevelGenerator.instance.creatingLevel)
        {
            yield return null;
        }
        // Needed alongside the flag wait, because the container may still be missing after
        // creatingLevel turns false.
        while (JSONLevelGenerator.instance.tileContainer == null)
        {
            yield return null;
        }
        SwitchTiles();
    }

    private void SwitchTiles()
    {

        // The lists are fields reused for every level, so the last level's picks must go.
        changedGroundBlocks.Clear();
        changedHazardBlocks.Clear();

        WorldBlock[] blocks = JSONLevelGenerator.instance.tileContainer.GetComponentsInChildren<WorldBlock>(true);
        // Half the changed share goes to each type: 200 blocks at 0.1 gives round(200 × 0.05) = 10
        // ground and 10 hazard at most.
        int totalPerType = Mathf.RoundToInt((blocks.Length) * (changePercent / 2));

        foreach(WorldBlock block in blocks)
        {
            // Each block passes with a probability of about changePercent, so fewer than the quota
            // may be picked. Blocks of any other type are ignored.
            if(Random.Range(0f,1f) > changePercent)
            {
                continue;
            }
            if(block.blockType == WorldBlock.Type.ground && changedGroundBlocks.Count < totalPerType)
            {
                changedGroundBlocks.Add(block);
            } else if (block.blockType == WorldBlock.Type.hazard && changedHazardBlocks.Count < totalPerType)
            {
                changedHazardBlocks.Add(block);
            }
        }

        // Trims hazards so each one has a ground partner. With 7 ground and 9 hazard picks, 2
        // hazards are dropped and 7 swaps run. With more ground than hazard, the loop simply stops
        // at the hazard count.
        if (changedHazardBlocks.Count > changedGroundBlocks.Count)
        {
            changedHazardBlocks.RemoveRange(changedGroundBlocks.Count, (changedHazardBlocks.Count - changedGroundBlocks.Count));
        }

        for (int i = 0; i < changedHazardBlocks.Count; i++)
        {
            

            Vector3 tempGroundPos = changedGroundBlocks[i].transform.localPosition;
            Vector3 tempGroundScale = changedGroundBlocks[i].transform.localScale;


            changedGroundBlocks[i].transform.localPosition = changedHazardBlocks[i].transform.localPosition;
            changedGroundBlocks[i].transform.localScale = changedHazardBlocks[i].transform.localScale;

            changedHazardBlocks[i].transform.localPosition = tempGroundPos;
            changedHazardBlocks[i].transform.localScale = tempGroundScale;

            // Both run after both transforms are swapped, so each block sees its final scale.
            changedGroundBlocks[i].HandleRescale();
            changedHazardBlocks[i].HandleRescale();
        }
        
    }




}
