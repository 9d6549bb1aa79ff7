public class Autotile
{
    // Tile index = which orthogonal neighbours are walls: up 1, right 2, down 4, left 8 (y grows upwards).
    // 16 tile indices (Draw.WallTiles/WallTilesFlip and quads have one entry each).
    // Corner pieces: corner * 4 + kind, corner TL 0, TR 1, BL 2, BR 3, kind = +1 if the horizontal
    // neighbour of that corner is a wall, +2 if the vertical one is: 16 pieces (Draw.WallBig/WallBigFlip).
    // Outside the level counts as wall: the level's border strips are drawn over the edge walls.
    public const int CornerPieceCount = 16;

    public struct Quad
    {
        public int TL;
        public int TR;
        public int BL;
        public int BR;
    }

    public static Quad[] quads = new Quad[16];

    public static void Init()
    {
        for (int i = 0; i < quads.Length; i++)
        {
            bool up = (i & 1) != 0, right = (i & 2) != 0, down = (i & 4) != 0, left = (i & 8) != 0;
            quads[i] = new Quad
            {
                TL = CornerPiece(0, left, up),
                TR = CornerPiece(1, right, up),
                BL = CornerPiece(2, left, down),
                BR = CornerPiece(3, right, down)
            };
        }
    }

    static int CornerPiece(int corner, bool horizontal, bool vertical)
    {
        return corner * 4 + (horizontal ? 1 : 0) + (vertical ? 2 : 0);
    }

    public static void DoAutotile()
    {
        foreach (Level level in World.levels)
        {
            for (int x = 0; x < level.width; x++)
            {
                for (int y = 0; y < level.height; y++)
                {
                    AutotileCell(level, x, y);
                }
            }
        }
    }

    // a wall moved into or out of (x, y): redo it and its neighbours
    public static void DoAutotileAroundPosition(Level level, int x, int y)
    {
        AutotileCell(level, x, y);
        AutotileCell(level, x, y + 1);
        AutotileCell(level, x + 1, y);
        AutotileCell(level, x, y - 1);
        AutotileCell(level, x - 1, y);
    }

    static void AutotileCell(Level level, int x, int y)
    {
        if (!level.InBounds(x, y))
            return;
        Block block = level.blocks[x, y];
        if (block == null || block.SubLevel != null)
            return;
        int up = WallAt(level, x, y + 1), right = WallAt(level, x + 1, y);
        int down = WallAt(level, x, y - 1), left = WallAt(level, x - 1, y);
        block.WallTileIndex = up | right * 2 | down * 4 | left * 8;
        // mirrored view: left and right neighbours swap
        block.WallTileIndexFlipH = up | left * 2 | down * 4 | right * 8;
    }

    static int WallAt(Level level, int x, int y)
    {
        if (!level.InBounds(x, y))
            return 1;
        Block block = level.blocks[x, y];
        return block != null && block.SubLevel == null ? 1 : 0;
    }
}
