/*
 * Builds map blocks as axis-aligned boxes. The six face children and the collider of each block
 * are sized from the block's scale, and faces hidden by neighbouring blocks are removed.
 * Block.Init registers a block in the shared static list and flags AIOutliner for a rebuild.
 * resize places the faces and the collider, then ToggleTransparency applies the editor's material
 * and layer. CullFaces checks this block's BlockData bounds against every registered block,
 * destroys covered face objects and deletes their two triangles from the mesh. BlockData.Init must
 * run before CullFaces, because it creates the culled and face arrays and captures the bounds.
 */
using UnityEngine;
using System.Collections.Generic;

public class Block : MonoBehaviour
{
    /// <summary>
    /// Distance in world units that each face child is pushed outward from the block's surface; the
    /// collider's total size on each axis also grows by this amount.
    /// </summary>
    public const float outline = 0.1f;
    /// <summary>
    /// Tolerance in world units for treating two faces as touching, or one block as covering
    /// another's face, in CullFaces.
    /// </summary>
    public const float error = 0.1f;

    bool init;
    public static Bounds mapBounds;

    /// <summary>
    /// Local positions of the centre of each side of a unit cube. In resize, the child at the same
    /// index gets this position, so the first six children must be ordered forward, back, up, down,
    /// right, left.
    /// </summary>
    public static Vector3[] facepos = new Vector3[]{ Vector3.forward * 0.5f, -Vector3.forward * 0.5f,
                                                     Vector3.up * 0.5f, -Vector3.up * 0.5f,
                                                     Vector3.right * 0.5f, -Vector3.right * 0.5f };


    /// <summary>
    /// Every registered block; CullFaces scans this list, and the init flag keeps a block from
    /// being added twice.
    /// </summary>
    public static List<Block> list = new List<Block>();

    /// <summary>
    /// When set, registering or unregistering this block leaves AIOutliner.needsRebuild untouched.
    /// </summary>
    [HideInInspector]
    public bool noRebuild;

    void Awake()
    {
        GetComponent<MeshRenderer>().enabled = true;
    }

    void Start()
    {
        Init();
    }

    /// <summary>
    /// Registers the block (deinit false) or unregisters it (deinit true), and acts only when the
    /// init flag differs from the requested state. Calling Init again on a block that is already
    /// registered just re-runs resize. Blocks parented to the clipboard are never registered, so
    /// pasted previews stay out of culling.
    /// </summary>
    public void Init(bool deinit = false)
    {
        if (init == deinit)
        {
            if (transform.parent == Clipboard.me.transform)
                return;
            init = !deinit;
            if (init)
            {
                list.Add(this);
                resize(transform.localScale);
            }
            else
            {
                list.Remove(this);
            }
            if (!noRebuild)
                AIOutliner.needsRebuild = true;
        }
        else
        {
            if (!deinit)
            {
                resize(transform.localScale);
            }
        }
    }

    /// <summary>
    /// A registered block that is destroyed is unregistered the same way as Init(true), so list
    /// holds no destroyed registered blocks.
    /// </summary>
    void OnDestroy()
    {
        if (init)
        {
            init = false;
            list.Remove(this);
            if (!noRebuild)
                AIOutliner.needsRebuild = true;
        }
    }

    /// <summary>
    /// Clamps each axis of scale to at least 1, applies it, repositions the six faces and sizes the
    /// collider. Example: scale (4,1,2) gives a collider size of (4.1/4, 1.1/1, 2.1/2) = (1.025,
    /// 1.1, 1.05) in local units, which is a world box 0.1 larger than the block on every axis.
    /// </summary>
    public void resize(Vector3 scale)
    {
        if (scale.x < 1)
        {
            scale.x = 1;
        }
        if (scale.y < 1)
        {
            scale.y = 1;
        }
        if (scale.z < 1)
        {
            scale.z = 1;
        }

        float outline = Block.outline;

        transform.localScale = scale;
        Transform tf;
        for (int i = 0; i < facepos.Length; i++)
        {
            tf = transform.GetChild(i);
            // The face first goes to its side centre in local space. It is then shifted outward by
            // outline in world space, so the gap stays 0.1 whatever the block's scale.
            tf.localPosition = facepos[i];
            if (tf.name.Equals("Xpos"))
            {
                tf.position += Vector3.right * outline;
            }
            else if (tf.name.Equals("Xneg"))
            {
                tf.position -= Vector3.right * outline;
            }
            else if (tf.name.Equals("Ypos"))
            {
                tf.position += Vector3.up * outline;
            }
            else if (tf.name.Equals("Yneg"))
            {
                tf.position -= Vector3.up * outline;
            }
            else if (tf.name.Equals("Zpos"))
            {
                tf.position += Vector3.forward * outline;
            }
            else if (tf.name.Equals("Zneg"))
            {
                tf.position -= Vector3.forward * outline;
            }
        }
        GetComponent<BoxCollider>().size = new Vector3((transform.localScale.x + outline) / transform.localScale.x,
                                                        (transform.localScale.y + outline) / transform.localScale.y,
                                                        (transform.localScale.z + outline) / transform.localScale.z);
        // Every resize also reapplies the editor's current transparency state to the repositioned
        // faces.
        ToggleTransparency();
    }

    /// <summary>
    /// While MapEditor.transparent is set, uses the transparent material and layer and hides every
    /// child face; otherwise restores the default material and layer and shows the faces.
    /// </summary>
    public void ToggleTransparency()
    {
        MeshRenderer rend = GetComponent<MeshRenderer>();
        if (MapEditor.transparent)
        {
            rend.sharedMaterial = MapEditor.me.transpMaterial;
            gameObject.layer = MapEditor.me.transpLayer;
        }
        else
        {
            rend.sharedMaterial = MapEditor.me.defMaterial;
            gameObject.layer = MapEditor.me.defLayer;
        }
        foreach (Transform tf in transform)
        {
            tf.gameObject.SetActive(!MapEditor.transparent);
        }
    }

    /// <summary>
    /// Visits each registered block other than itself and the block it was copied from, and tests
    /// each axis. The other block must cover this face on the two perpendicular axes within error,
    /// and its opposite side must lie within error of this face. Example: this block
    /// (0,0,0)-(2,2,2) and another (2,0,-1)-(3,3,3) overlap fully on y and z, and 2 - 2 = 0 &lt;
    /// 0.1, so Xpos is culled.
    /// </summary>
    public void CullFaces()
    {
        BlockData mydata = GetComponent<BlockData>();
        if (!mydata)
        {
            Debug.Log("whatthefuckingshit");
            return;
        }

        // Triangle indices to delete. Each face is two triangles of the box mesh, e.g. Xpos is
        // triangles 0 and 1 and Xneg is 4 and 5.
        List<int> todel = new List<int>();

        foreach (Block b in list)
        {
            if (b != this && mydata.copyof != b)
            {
                BlockData otherdata = b.GetComponent<BlockData>();
                if (!mydata.culled[0][0] || !mydata.culled[0][1]) // Xpos and Xneg
                {
                    if (mydata.min.y + error > otherdata.min.y && mydata.min.z + error > otherdata.min.z &&
                        mydata.max.y - error < otherdata.max.y && mydata.max.z - error < otherdata.max.z)
                    {
                        if (!mydata.culled[0][0] && Mathf.Abs(mydata.max.x - otherdata.min.x) < error)
                        {
                            mydata.culled[0][0] = true;
                            Destroy(mydata.face[0][0]);
                            todel.Add(0);
                            todel.Add(1);
                        }
                        if (!mydata.culled[0][1] && Mathf.Abs(mydata.min.x - otherdata.max.x) < error)
                        {
                            mydata.culled[0][1] = true;
                            Destroy(mydata.face[0][1]);
                            todel.Add(4);
                            todel.Add(5);
                        }
                    }
                }
                if (!mydata.culled[1][0] || !mydata.culled[1][1]) // Ypos and Yneg
                {
                    if (mydata.min.x + error > otherdata.min.x && mydata.min.z + error > otherdata.min.z &&
                        mydata.max.x - error < otherdata.max.x && mydata.max.z - error < otherdata.max.z)
                    {
                        if (!mydata.culled[1][0] && Mathf.Abs(mydata.max.y - otherdata.min.y) < error)
                        {
                            mydata.culled[1][0] = true;
                            Destroy(mydata.face[1][0]);
                            todel.Add(2);
                            todel.Add(3);
                        }
                        if (!mydata.culled[1][1] && Mathf.Abs(mydata.min.y - otherdata.max.y) < error)
                        {
                            mydata.culled[1][1] = true;
                            Destroy(mydata.face[1][1]);
                            todel.Add(6);
                            todel.Add(7);
                        }
                    }
                }
                // In 2D mode the Zpos face is dropped without any overlap test, as soon as the
                // loop reaches any other block.
                if (!mydata.culled[2][0] && Globals.is2D) // 2D hack
                {
                    mydata.culled[2][0] = true;
                    Destroy(mydata.face[2][0]);
                    todel.Add(10);
                    todel.Add(11);
                }

                if (!mydata.culled[2][0] || !mydata.culled[2][1]) // ForwardPos and ForwardNeg
                {
                    if (mydata.min.x + error > otherdata.min.x && mydata.min.y + error > otherdata.min.y &&
                        mydata.max.x - error < otherdata.max.x && mydata.max.y - error < otherdata.max.y)
                    {
                        if (!mydata.culled[2][0] && Mathf.Abs(mydata.max.z - otherdata.min.z) < error)
                        {
                            mydata.culled[2][0] = true;
                            Destroy(mydata.face[2][0]);
                            todel.Add(10);
                            todel.Add(11);
                        }
                        if (!mydata.culled[2][1] && Mathf.Abs(mydata.min.z - otherdata.max.z) < error)
                        {
                            mydata.culled[2][1] = true;
                            Destroy(mydata.face[2][1]);
                            todel.Add(8);
                            todel.Add(9);
                        }
                    }
                }
            }
        }
        // Triangles are removed in one pass after every block has been checked.
        DeleteSides(todel);
    }

    /// <summary>
    /// Removes whole triangles from this block's own mesh instance (MeshFilter.mesh). It walks from
    /// triangle 11 down, so earlier removals don't shift the indices still to be checked. Expects
    /// the twelve triangles of a box in their original order.
    /// </summary>
    void DeleteSides(List<int> todel)
    {
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        List<int> triangles = new List<int>(mesh.triangles);
        for (int i = 11; i >= 0; i--)
        {
            if (todel.Contains(i))
            {
                for (int j = 0; j < 3; j++)
                {
                    // Removing at i*3 three times drops the three vertex indices of triangle i,
                    // because the later entries slide down each time.
                    triangles.RemoveAt(i * 3);
                }
            }
        }

        mesh.triangles = triangles.ToArray();
    }
}

/// <summary>
/// Snapshot of a block's world-space bounds and the cull state of each face, read and updated by
/// CullFaces.
/// </summary>
public class BlockData : MonoBehaviour
{
    public Vector3 min;
    public Vector3 max;
    /// <summary>
    /// Block this one was copied from; CullFaces never culls against it.
    /// </summary>
    public Block copyof;

    /// <summary>
    /// Indexed [axis][side], with axis 0 = x, 1 = y, 2 = z and side 0 = positive, 1 = negative; the
    /// inner arrays are created by Init.
    /// </summary>
    public bool[][] culled = new bool[3][];
    public GameObject[][] face = new GameObject[3][];

    public void Init()
    {
        for (int i = 0; i < 3; i++)
        {
            culled[i] = new bool[2];
            for (int j = 0; j < 2; j++)
            {
                culled[i][j] = false;
            }
            face[i] = new GameObject[2];
        }

        face[0][0] = transform.Find("Xpos").gameObject;
        face[0][1] = transform.Find("Xneg").gameObject;

        face[1][0] = transform.Find("Ypos").gameObject;
        face[1][1] = transform.Find("Yneg").gameObject;

        face[2][0] = transform.Find("Zpos").gameObject;
        face[2][1] = transform.Find("Zneg").gameObject;

        // Bounds come from position and localScale at the time of the call, so Init must run again
        // after the block moves or resizes.
        min = transform.position - transform.localScale * 0.5f;
        max = transform.position + transform.localScale * 0.5f;
    }
}
