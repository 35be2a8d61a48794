/*
 * Builds a level's game objects from a Tiled JSON map. GenerateLevel picks the tilemap prefab set
 * and the JSON asset by the same index, fires create_level, notifies tilemapChanged subscribers
 * and creates a fresh container. HandleJSONString then parses the map, and CreateRectangles builds
 * each object layer in a fixed order through CreateTexture. Terminals and milestones are built
 * first so each milestone's cumulative distance from the start can be measured. creatingLevel
 * stays set while the synchronous build runs and is cleared before a normal return.
 */
using UnityEngine;

public class JSONLevelGenerator : MonoBehaviour
{
    const long FLAG_FLIP_HORIZONTAL = (1u << 31);
    const long FLAG_FLIP_VERTICAL = (1u << 30);
    const long FLAG_FLIP_DIAGONAL = (1u << 29);

    public static JSONLevelGenerator instance;

    public const float BASE_WORLD_BLOCK_SIZE = 1.28f;
    public float tileWidth = 1.28f;
    public float tileHeight = 1.28f;

    public int currentJsonIndex { get; private set; }

    public TextAsset[] jsonFiles;
    public TextAsset currentJsonFile;
    public Tilemap[] tilemaps;

    public bool[] endlessScrollingX;

    public Tilemap tilemap;

    public GameObject tileContainer { get; private set; }

    public bool creatingLevel;

    public GameObject milestoneObject;
    public GameObject[] levelTerminalObjects;

    public GameObject[] particleSystems;

    private EventDelegate createLevelEventDelegate;

    public delegate void TilemapChanged();
    public TilemapChanged tilemapChanged;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        createLevelEventDelegate = EventDelegateCreator.instance.GetEventDelegate("create_level");
    }

    /// <summary>
    /// fileIndex must be valid for both tilemaps and jsonFiles. A previous tileContainer is not
    /// destroyed here; only the reference is replaced.
    /// </summary>
    public void GenerateLevel(int fileIndex)
    {
        createLevelEventDelegate.DispatchEvent();
        creatingLevel = true;

        currentJsonIndex = fileIndex;

        tilemap = tilemaps[fileIndex];

        if (tilemapChanged != null)
        {
            tilemapChanged();
        }

        tileContainer = new GameObject();
        tileContainer.name = "Level " + fileIndex;

        currentJsonFile = jsonFiles[fileIndex];

        HandleJSONString(currentJsonFile.ToString());
    }

    private void CreateRectangles(JSONObject levelMap)
    {
        Debug.Log("Creating start and end objects");
        CreateTexture(levelMap, (int)LayerType.START_END, levelTerminalObjects);

        int counter = 0;

        Debug.Log("Creating milestone objects");
        GameObject[] milestoneObjects = CreateTexture(levelMap, (int)LayerType.MILESTONE, new GameObject[] { milestoneObject });
        foreach (GameObject milestone in milestoneObjects)
        {
            milestone.name = "Milestone " + counter;
            counter++;
        }

        TerminalBlock[] terminalBlocks = tileContainer.GetComponentsInChildren<TerminalBlock>();
        GameObject levelStartBlockObject = null;
        GameObject levelEndBlockObject = null;
        // The start/end pair is required. With any other count, none of the remaining layers are
        // built.
        if (terminalBlocks.Length != 2)
        {
            Debug.LogError("There must be exactly 2 terminal blocks. Now there are " + terminalBlocks.Length);
            return;
        }
        else
        {
            // Only the first block's type is checked; the other block is taken as its opposite.
            if (terminalBlocks[0].blockType == TerminalBlock.TerminalType.START)
            {
                levelStartBlockObject = terminalBlocks[0].gameObject;
                levelEndBlockObject = terminalBlocks[1].gameObject;
            }
            else
            {
                levelStartBlockObject = terminalBlocks[1].gameObject;
                levelEndBlockObject = terminalBlocks[0].gameObject;
            }
        }

        // Calculate milestone distance from start
        float distance = 0;
        Vector2 milestonePosition = Vector2.zero;
        MilestoneBlock prevBlock = null;
        // Distances are summed along straight segments in layer order. For example, start (0,0),
        // milestones (3,4) and (3,10), and end (3,12) give 5, 11 and a total of 13.
        foreach (GameObject milestone in milestoneObjects)
        {
            float segmentLength = 0;
            milestonePosition = milestone.transform.position;
            if (prevBlock == null)
            {
                segmentLength = Vector3.Distance(levelStartBlockObject.transform.position, milestonePosition);
            }
            else
            {
                segmentLength = Vector3.Distance(prevBlock.transform.position, milestonePosition);
            }
            MilestoneBlock newBlock = milestone.GetComponent<MilestoneBlock>();
            distance += segmentLength;
            newBlock.SetDistanceFromStart(distance);
            prevBlock = newBlock;
        }
        // The layer needs at least one milestone, because without one prevBlock would still be
        // null here.
        distance += Vector3.Distance(prevBlock.transform.position, levelEndBlockObject.transform.position);
        MilestoneBlock.totalDistance = distance;

        Debug.Log("Total level distance: " + distance);

        // The remaining layers are built in this order. The two ground layers also get the Ground
        // physics layer.
        Debug.Log("Creating ground filler objects");
        CreateTexture(levelMap, (int)LayerType.FILLER, tilemap.fillerVariations);

        Debug.Log("Creating ground top objects");
        CreateTexture(levelMap, (int)LayerType.GROUND_TOP, tilemap.groundTopVariations, "Ground");

        Debug.Log("Creating ground plain objects");
        CreateTexture(levelMap, (int)LayerType.GROUND, tilemap.groundVariations, "Ground");

        Debug.Log("Creating hazard filler objects");
        CreateTexture(levelMap, (int)LayerType.HAZARD_FILLER, tilemap.hazardFillerVariations);

        counter = 0;

        Debug.Log("Creating pickable objects");
        GameObject[] pickableObjects = CreateTexture(levelMap, (int)LayerType.PICKABLE, tilemap.pickableVariations);
        foreach (GameObject pickableObject in pickableObjects)
        {
            pickableObject.name = "Pickable";
        }

        Debug.Log("Creating hazard objects");
        CreateTexture(levelMap, (int)LayerType.HAZARD, tilemap.hazardVariations);
    }

    private GameObject[] CreateTexture(JSONObject levelMap, int layerId, GameObject[] variations, string layerName = "")
    {
        // layerId indexes the map's layers array directly, so the layer order in Tiled must match
        // the LayerType values.
        JSONObject[] layerObjects = levelMap.GetField("layers")[layerId].GetField("objects").list.ToArray();

        // Skipped items leave no slot: counter only grows on success, and the array is cut to it
        // at the end.
        GameObject[] createdObjects = new GameObject[layerObjects.Length];

        int counter = 0;

        foreach (JSONObject item in layerObjects)
        {
            // Tiled measures in pixels with y growing downward, so values are divided by 100 and y
            // is negated.
            float itemX = (float)item.GetField("x").n / 100;
            float itemY = (float)item.GetField("y").n / (-100);

            // Width and height in Tiled is in pixels, so divide 100 to get meters
            float width = (float)item.GetField("width").n / 100;
            float height = (float)item.GetField("height").n / 100;

            // Tiled gives the top-left corner; this moves it to the centre and then shifts by half
            // of a 1.28 block. For example, x 128, y 256, width 256 and height 128 give (1.28 +
            // 1.28 - 0.64, -2.56 - 0.64 + 0.64) = (1.92, -2.56).
            Vector3 texturePosition = new Vector3(itemX + width / 2 - 0.64f, itemY - height / 2 + 0.64f, 0);

            int variationId = 0;
            float texturePositionZ = 0;

            // Replace variation ID with set variation in Tiled if possible
            if (item.HasField("properties"))
            {
                JSONObject properties = item.GetField("properties");

                if (properties.HasField("variation"))
                {
                    // Tiled variations are 1-based, so a value of 2 selects index 1. A value of 0
                    // becomes -1 and is rejected below.
                    variationId = (int)properties.GetField("variation").f - 1;
                }
                if (properties.HasField("z"))
                {
                    texturePositionZ = properties.GetField("z").f;
                    // For example, a z property of 5 becomes -0.5.
                    texturePositionZ /= -10;
                }
            }

            texturePosition.z = texturePositionZ;

            // An out-of-range variation is logged and the object is not created.
            if (variations.Length <= variationId)
            {
                Debug.LogError("Variation ID " + variationId + " not defined for an object");
                continue;
            }
            else if (variationId < 0)
            {
                Debug.LogError("Invalid object variation ID " + variationId);
                continue;
            }

            GameObject textureGameObject = Instantiate(variations[variationId], texturePosition, Quaternion.identity);
            textureGameObject.transform.SetParent(tileContainer.transform);
            createdObjects[counter] = textureGameObject;

            // Each object with a MeshRenderer gets a new material that carries only the prefab's
            // shader and main texture, tiled once per tile size. A 2.56-wide object with tileWidth
            // 1.28 repeats the texture twice. The localScale set afterwards replaces the prefab's
            // scale with the rectangle size.
            MeshRenderer mr = textureGameObject.GetComponent<MeshRenderer>();

            // If the texture has a mesh renderer, perform UV mapping
            if (mr != null)
            {
                // Get main texture
                Texture texture = mr.sharedMaterial.mainTexture;

                // Create new material and add shader from prefab
                Material mat = new Material(mr.sharedMaterial.shader);

                // UV map material
                mat.mainTextureScale = new Vector2(width / tileWidth, height / tileHeight);

                // Set to texture renderer
                mr.material = mat;

                // Set main texture
                mr.material.mainTexture = texture;
            }

            // Set texture scale
            textureGameObject.transform.localScale = new Vector3(width, height, 1);

            // Set collision layer
            if (layerName.Length != 0)
            {
                textureGameObject.layer = LayerMask.NameToLayer(layerName);
            }

            counter++;
        }

        System.Array.Resize(ref createdObjects, counter);
        return createdObjects;
    }

    private void HandleJSONString(string jsonString)
    {
        JSONObject levelMap = new JSONObject(jsonString);
        CreateRectangles(levelMap);

        // This line is also reached when CreateRectangles stops early, so a map with bad terminals
        // still ends the build.
        creatingLevel = false;
    }

    public GameObject GetTileContainer()
    {
        return tileContainer;
    }
}
