using UnityEngine;

// Isometric board: grid x runs down-right on screen, grid y up-right.
public class IsoGrid
{
    // Sizes of the last grid built, used by the static world position lookup.
    static float tileWidthHalf = 0.5f;
    static float tileHeightHalf = 0.285f;
    static float originY = 0f;

    float w;
    float h;
    float oy;

    public IsoGrid(int cols, int rows, float tileWidthHalf, float tileHeightHalf, float originY)
    {
        w = tileWidthHalf;
        h = tileHeightHalf;
        oy = originY;

        IsoGrid.tileWidthHalf = tileWidthHalf;
        IsoGrid.tileHeightHalf = tileHeightHalf;
        IsoGrid.originY = originY;
    }

    public static Vector3 GetIsoWorldPositionFromGridPosition(int x, int y, int z, float scale)
    {
        return new Vector3((x + y) * tileWidthHalf * scale, originY + (y - x) * tileHeightHalf * scale, z);
    }

    // Inverse of the above at scale 1, rounded to the nearest cell so small offsets
    // (the Modern theme's +0.035 y) still land on their cell.
    public Vector3 GetIsoGridPositionFromWorldPosition(Vector3 pos)
    {
        float sum = pos.x / w;              // x + y
        float diff = (pos.y - oy) / h;      // y - x
        return new Vector3(Mathf.RoundToInt((sum - diff) * 0.5f), Mathf.RoundToInt((sum + diff) * 0.5f), 0);
    }
}
