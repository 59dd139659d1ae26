/*
 * Builds a UI minimap from the pathfinding graph. Create makes a Map object on the UI layer. Scan
 * is called per room and adds a child image whose texture samples the level's A* graph at one
 * point per tile, colouring each pixel by the nearest node's tag. Scan also adds a yellow
 * player-spawn marker to the room with Id 0. ResetPivot shifts all children so their average
 * position lands on the Map's own position.
 */
using UnityEngine;
using UnityEngine.UI;
using Pathfinding;
using Delaunay;

public class Map : MonoBehaviour
{
    private MapData data;
    private Level level;

    public static Map Create(MapData data, Level level)
    {
        var map = new GameObject("Map").AddComponent<Map>();
        map.data = data;
        map.level = level;

        map.gameObject.layer = LayerHelper.ui;
        map.gameObject.AddComponent<RectTransform>();
        return map;
    }

    public void ResetPivot()
    {
        var position = Vector3.zero;

        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            position += child.position;
        }
        position /= transform.childCount;

        // delta moves the children's centroid onto this transform. For example, children at x=0
        // and x=10 with the map at x=0 give a centroid of 5 and a delta of -5, so the children end
        // at -5 and 5.
        var delta = transform.position - position;

        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            child.position += delta;
        }
    }

    public void Scan(Room room)
    {
        var obj = new GameObject(room.name);
        obj.layer = LayerHelper.ui;
        obj.transform.SetParent(transform, false);
        // With one pixel per tile, the texture resolution and the rect size in UI units both equal
        // the room's tile count.
        var size = new Vector2Int(room.tileSize.x, room.tileSize.y); // tex resolution
        var rect = obj.AddComponent<RectTransform>();
        rect.sizeDelta = size;
        // Dividing world positions by LevelScale makes one tile one UI unit; world x and z become
        // the map's x and y.
        var pos = room.transform.position / LevelGenerator.Instance.LevelScale;
        obj.transform.localPosition = new Vector3(pos.x, pos.z, 0);

        var tex = new Texture2D(size.x, size.y, TextureFormat.RGBA32, true);
        tex.filterMode = FilterMode.Point;
        tex.wrapMode = TextureWrapMode.Clamp;

        for (int tx = 0; tx < size.x; tx++)
        {
            for (int ty = 0; ty < size.y; ty++)
            {
                // Sample point for tile (tx, ty), relative to the room centre, at the middle of
                // that tile. For example, with a room 40 wide, 4 tiles and a LevelScale of 10,
                // tx=0 gives 0 - 20 + 5 = -15 and tx=1 gives 10 - 20 + 5 = -5.
                var point = new Vector2(
                    tx * room.Size.x / size.x - room.Size.x / 2 + LevelGenerator.Instance.LevelScale / 2,
                    ty * room.Size.y / size.y - room.Size.y / 2 + LevelGenerator.Instance.LevelScale / 2);
                var roomPoint = new Vector3(point.x + room.transform.position.x, 0, point.y + room.transform.position.z);
                // Looks up the nearest node in the graph at level.graphIndex; that node's tag
                // picks the pixel colour.
                var nn = AstarPath.active.data.graphs[level.graphIndex].GetNearest(roomPoint);
                var node = nn.node;
                // Tags without a case stay fully transparent. Multiplying a Color scales alpha
                // too, so tags 8, 5 and 7/1 get the primary UI colour at a quarter, half and three
                // quarters of its strength and opacity.
                var col = new Color(0, 0, 0, 0);

                switch (node.Tag)
                {
                    case 8:
                        col = Colors.UIPrimary.Color * 0.25f;
                        break;

                    case 5:
                        col = Colors.UIPrimary.Color * 0.5f;
                        break;

                    case 7:
                    case 1:
                        col = Colors.UIPrimary.Color * 0.75f;
                        break;
                }

                tex.SetPixel(tx, ty, col);
            }
        }

        // Apply uploads the SetPixel changes; without it, the sprite would not show the sampled
        // colours.
        tex.Apply();

        var image = obj.AddComponent<Image>();
        // The sprite covers the whole texture and has its pivot at the centre, matching the rect's
        // centred placement.
        var sprite = Sprite.Create(tex, new Rect(Vector2.zero, size), Vector2.one * 0.5f);
        image.sprite = sprite;

        if (room.Id == 0) // starting room
        {
            CreateMarker(obj.transform, room, level.playerSpawn, Color.yellow);
        }
    }

    private void CreateMarker(Transform mapRoom, Room worldRoom, Vector3 worldPos, Color color)
    {
        // The marker offset is the spawn's position relative to the room centre. It is scaled down
        // by LevelScale and turned from x/z into map x/y, so it lines up with Scan's pixels.
        Vector3 pos = (worldPos - worldRoom.transform.position) / LevelGenerator.Instance.LevelScale;
        pos = new Vector3(pos.x, pos.z, 0);
        var image = HImage.Create(mapRoom, UIResources.Circle, Vector2.one * 0.5f, color, true);
        image.transform.localPosition = pos;
    }
}
