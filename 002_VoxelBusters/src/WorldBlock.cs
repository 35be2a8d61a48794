/*
 * Base component for level blocks sized in whole cells of
 * JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE. Start calls HandleRescale, which tiles the texture to
 * the block's size and marks the block vertical or single-cell. Deactivate takes a hit point,
 * snaps it to a grid cell inside the block and places a DeactivatedBlock there. It then splits the
 * block around that cell: the part before the cell becomes a cloned block, the block itself
 * shrinks to the part after it, and pieces under half a cell are dropped.
 */
using UnityEngine;

public class WorldBlock : MonoBehaviour {
    public static class Type { public const int ground = 0; public const int hazard = 1; }

    [HideInInspector]
    public int blockType = 0;
    public DeactivatedBlock deactivatedBlock;
    /// <summary>
    /// HandleRescale is the only code that sets these flags, and it only ever sets them to true, so
    /// they are false until Start runs.
    /// </summary>
    private bool isVertical = false;
    private bool isSingle = false;
    public bool cannotBeDeactivated = false;

    protected virtual void Awake() {

    }

    protected virtual void Start() {
        HandleRescale();
    }

    //Called when player interacts with this block
    public virtual void Interact() {

    }

    /// <summary>
    /// Returns null and changes nothing when no DeactivatedBlock prefab is set or
    /// cannotBeDeactivated is true; otherwise it returns the placed cell.
    /// </summary>
    public virtual DeactivatedBlock Deactivate(Vector3 point) {
        if (deactivatedBlock == null || cannotBeDeactivated) {
            return null;
        }

        Vector3 deactivatedPos = point;

        // Snaps the point to the nearest grid multiple; with size 1, a point at (3.6, 2.2) becomes
        // (4, 2).
        deactivatedPos.x = Mathf.Round(deactivatedPos.x / JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE) * JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;
        deactivatedPos.y = Mathf.Round(deactivatedPos.y / JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE) * JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;

        // A point on or beyond a side of the block is shifted one cell inward along that axis, so
        // the cell lands inside the block.
        if (point.x <= transform.position.x - transform.localScale.x / 2.0f) {
            deactivatedPos.x += JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;
        }
        else if (point.x >= transform.position.x + transform.localScale.x / 2.0f) {
            deactivatedPos.x -= JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;
        }

        if (point.y <= transform.position.y - transform.localScale.y / 2.0f) {
            deactivatedPos.y += JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;
        }
        else if (point.y >= transform.position.y + transform.localScale.y / 2.0f) {
            deactivatedPos.y -= JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;
        }

        DeactivatedBlock deactivatedCell = Instantiate(deactivatedBlock);
        // The cell joins this block's parent, next to the pieces made below.
        deactivatedCell.transform.SetParent(transform.parent);
        deactivatedCell.transform.position = deactivatedPos;

        // A one-cell block is replaced entirely by the deactivated cell.
        if (isSingle) {
            Destroy(gameObject);
        }
        else if (isVertical) {
            // diff is the height from the block's bottom to the hit cell, floored to whole cells.
            // With size 1 and the parent at the origin, a 5-high block centred at y 2 spans -0.5
            // to 4.5; a hit at y 2.4 gives 2.9, which floors to 2.
            float baseY = transform.localPosition.y - transform.localScale.y / 2.0f;
            float deactivatedY = point.y;

            float diff = deactivatedY - baseY;

            diff = Mathf.Floor(diff / JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE) * JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;

            // A hit exactly on the top edge floors to the full height, so one cell is taken off to
            // keep the lower piece below the hit cell.
            if (diff == transform.localScale.y) {
                diff -= JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;
            }

            // A lower piece is made only when at least one whole cell lies below the hit;
            // otherwise diff is zeroed, so the size below counts just the hit cell.
            if (diff > JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE / 2.0f) {
                GameObject newBlock = Instantiate(gameObject);
                newBlock.transform.SetParent(transform.parent);

                Vector3 newScale = transform.localScale;
                newScale.y = diff;
                newBlock.transform.localScale = newScale;

                // In the example the lower piece is centred at -0.5 + 1 = 0.5, covering -0.5 to
                // 1.5.
                float newBlockY = (baseY) + diff / 2.0f;

                Vector3 newPos = transform.position;
                newPos.y = newBlockY;
                newBlock.transform.position = newPos;

                Vector2 newTextScale = Vector2.one;
                newTextScale.x = newBlock.transform.localScale.x / JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;
                newTextScale.y = newBlock.transform.localScale.y / JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;
                newBlock.GetComponent<MeshRenderer>().material.mainTextureScale = newTextScale;
            }
            else {
                diff = 0;
            }

            // This block keeps what lies above the hit cell: 5 − (2 + 1) = 2 cells in the example.
            float remainingSize = transform.localScale.y - (diff + JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE);

            Vector3 currentTransformScale = transform.localScale;
            currentTransformScale.y = remainingSize;
            transform.localScale = currentTransformScale;

            // Less than half a cell remains when the hit was in the top cell, and the block is
            // then removed.
            if (currentTransformScale.y < JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE / 2.0f) {
                Destroy(gameObject);
            }
            else {
                Vector3 myPos = transform.position;
                // This places the shrunk block directly above the hit cell: 2 + 1 + 0.5 = 3.5 in
                // the example, covering 2.5 to 4.5.
                myPos.y = deactivatedCell.transform.position.y + currentTransformScale.y / 2.0f + (JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE / 2.0f);
                transform.localPosition = myPos;

                Vector2 myTextScale = Vector2.one;
                myTextScale.x = transform.localScale.x / JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;
                myTextScale.y = transform.localScale.y / JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;
                GetComponent<MeshRenderer>().material.mainTextureScale = myTextScale;
            }
        }
        else {
            // The horizontal split works like the vertical one, but along x and measured from the
            // block's left edge.
            float baseX = transform.localPosition.x - transform.localScale.x / 2.0f;
            float deactivatedX = point.x;

            float diff = deactivatedX - baseX;

            diff = Mathf.Floor(diff / JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE) * JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;

            // A hit at the very right edge would leave no cell for the deactivated block, so one
            // cell is taken back.
            if (diff > transform.localScale.x - JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE / 2.0f) {
                diff -= JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;
            }

            // With size 1, a 6-wide block hit in its third cell gives diff 2, so a 2-wide piece is
            // cloned on the left.
            if (diff > JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE / 2.0f) {
                GameObject newBlock = Instantiate(gameObject);
                newBlock.transform.SetParent(transform.parent);

                Vector3 newScale = transform.localScale;
                newScale.x = diff;
                newBlock.transform.localScale = newScale;

                float newBlockX = (baseX) + diff / 2.0f;

                Vector3 newPos = transform.position;
                newPos.x = newBlockX;
                newBlock.transform.position = newPos;

                HandleRescale();
            }
            else {
                diff = 0;
            }

            // In that example 6 − (2 + 1) = 3 cells stay in this block, to the right of the hit
            // cell.
            float remainingSize = transform.localScale.x - (diff + JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE);

            Vector3 currentTransformScale = transform.localScale;
            currentTransformScale.x = remainingSize;
            transform.localScale = currentTransformScale;

            // Under half a cell is left only when the hit was in the rightmost cell.
            if (currentTransformScale.x < JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE / 2.0f) {
                Destroy(gameObject);
            }
            else {
                Vector3 myPos = transform.position;
                myPos.x = deactivatedCell.transform.position.x + currentTransformScale.x / 2.0f + (JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE / 2.0f);
                transform.localPosition = myPos;

                // Retiles the texture for this block's shorter width.
                HandleRescale();
            }
        }
        return deactivatedCell;
    }

    /// <summary>
    /// Sets texture tiling to one repeat per cell, so a 3 × 1 block gets (3, 1). A block without a
    /// MeshRenderer skips the tiling but still gets its flags.
    /// </summary>
    public virtual void HandleRescale() {

        Vector2 myTextScale = Vector2.one;
        myTextScale.x = transform.localScale.x / JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;
        myTextScale.y = transform.localScale.y / JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE;
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer != null) {
            meshRenderer.material.mainTextureScale = myTextScale;
        }

        // Only a block taller than it is wide counts as vertical; square blocks split along x.
        if (transform.localScale.y > transform.localScale.x) {
            isVertical = true;
        }

        // This uses exact float equality, so only a block exactly one cell in both axes is single.
        if (transform.localScale.x == JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE) {
            if (transform.localScale.y == JSONLevelGenerator.BASE_WORLD_BLOCK_SIZE) {
                isSingle = true;
            }
        }
    }
}
