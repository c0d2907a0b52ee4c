/*
 * Holds copied map parts as children of a single clipboard object, and pastes, mirrors and rotates
 * them. Copying runs StartCopy, then Add for each source, then EndCopy, which centres the
 * clipboard on the copies and parents them to it. Pasting runs StartPaste, which shows the
 * clipboard so it follows the pointer, then EndPaste, which clones every child into the map and
 * records one undo step. Modify transforms the children in place around the clipboard's rounded
 * position.
 */
using UnityEngine;
using System.Collections.Generic;

public class Clipboard : MonoBehaviour
{
    /// <summary>
    /// Single instance set in Awake; every static method works through it.
    /// </summary>
    public static Clipboard me;

    public Transform pointer;

    /// <summary>
    /// Source transforms already copied during the current copy, used to skip duplicates.
    /// </summary>
    public static List<Transform> added = new List<Transform>();
    /// <summary>
    /// Fresh clones made by Add, waiting for EndCopy to parent them.
    /// </summary>
    public static List<Transform> children = new List<Transform>();
    /// <summary>
    /// Scratch lists that Modify refills and then clears.
    /// </summary>
    public static List<MapObject> myobjects = new List<MapObject>();
    public static List<Block> myblocks = new List<Block>();

    void Awake()
    {
        me = this;
        // Stays inactive except while a paste is being placed.
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (!MapEditor.editing)
        {
            return;
        }
        // Follows the pointer only while the map editor is open.
        transform.position = pointer.position;
    }

    /// <summary>
    /// Returns false and stays hidden when nothing has been copied.
    /// </summary>
    public static bool StartPaste()
    {
        if (me.transform.childCount < 1)
        {
            return false;
        }
        me.gameObject.SetActive(true);
        return true;
    }

    public static void EndPaste()
    {
        // Does nothing unless StartPaste has shown the clipboard.
        if (!me.gameObject.activeSelf)
            return;
        EditHistory.StartStep("Paste");
        foreach (Transform tf in me.transform)
        {
            GameObject go = Instantiate(tf.gameObject, tf.position, tf.rotation);
            go.name = tf.name;
            Transform newtf = go.transform;
            newtf.SetParent(null, true);
            if (go.GetComponent<Block>())
            {
                // Blocks are recorded by their corner bounds passed through MapEditor.Rounden,
                // then Init registers the clone in Block.list.
                Vector3 min = MapEditor.Rounden(newtf.position - newtf.localScale * 0.5f);
                Vector3 max = MapEditor.Rounden(newtf.position + newtf.localScale * 0.5f);
                EditHistory.StepAddAction(EditHistory.EditAction.ActionType.AddCube, min, max);
                go.GetComponent<Block>().Init();
            }
            else if (go.GetComponent<MapObject>())
            {
                EditHistory.StepAddAction(EditHistory.EditAction.ActionType.AddObj, newtf.position, EditMode.getObjectInd(go.name));
            }
        }
        EditHistory.EndStep();
        // Rotation is reset so the next paste starts unrotated.
        me.transform.rotation = Quaternion.identity;
        me.gameObject.SetActive(false);
    }

    public static void StartCopy()
    {
        added.Clear();
        children.Clear();
        // Old contents are destroyed so only the new selection remains.
        foreach (Transform tf in me.transform)
        {
            Destroy(tf.gameObject);
        }
    }

    public static void Add(Transform t)
    {
        if (added.Contains(t))
            return;
        added.Add(t);
        // The clone is a root object at the source's world pose, so in EndCopy its localPosition
        // equals its world position.
        GameObject go = Instantiate(t.gameObject, t.position, t.rotation);
        children.Add(go.transform);
        go.name = t.name;
    }

    public static void EndCopy()
    {
        added.Clear();
        if (children.Count < 1)
        {
            return;
        }

        // The centre is the mean of the copies' positions, passed through MapEditor.Rounden; e.g.
        // copies at (0,0,0) and (4,0,2) average to (2,0,1).
        Vector3 avgpos = Vector3.zero;
        foreach (Transform child in children)
        {
            avgpos += child.localPosition;
        }
        avgpos = MapEditor.Rounden(avgpos / children.Count);
        me.transform.position = avgpos;
        foreach (Transform child in children)
        {
            // Reparenting keeps world positions, so each copy now sits at its offset from the
            // centre.
            child.SetParent(me.transform, true);
        }
        children.Clear();
    }

    /// <summary>
    /// Actions 3, 4 and 5 mirror positions across the pivot on x, y or z. Actions 6 to 11 rotate by
    /// +90 or -90 degrees about x, y or z, and values above 11 rotate like 6. Values below 3 change
    /// nothing. Map objects only move, while blocks are rebuilt as axis-aligned boxes.
    /// </summary>
    public static void Modify(int action = 0)
    {
        // The pivot is the clipboard position rounded to whole units on each axis.
        Vector3 roundpos = me.transform.position;
        roundpos.x = Mathf.Round(roundpos.x);
        roundpos.y = Mathf.Round(roundpos.y);
        roundpos.z = Mathf.Round(roundpos.z);

        myobjects.Clear();
        myblocks.Clear();
        foreach (Transform tf in me.transform)
        {
            MapObject mo = tf.GetComponent<MapObject>();
            if (mo)
                myobjects.Add(mo);
            Block mb = tf.GetComponent<Block>();
            if (mb)
                myblocks.Add(mb);
        }
        foreach (MapObject obj in myobjects)
        {
            if (action >= 3 && action <= 5)
            {
                Vector3 p = obj.transform.position;
                if (action == 3)
                {
                    // Mirror example: pivot x 2 and object x 5 gives 2 - (5 - 2) = -1.
                    p.x = roundpos.x - (p.x - roundpos.x);
                }
                else if (action == 4)
                {
                    p.y = roundpos.y - (p.y - roundpos.y);
                }
                else if (action == 5)
                {
                    p.z = roundpos.z - (p.z - roundpos.z);
                }
                obj.transform.position = p;
            }
            if (action > 5)
            {
                Quaternion q = Quaternion.Euler(90f, 0, 0);
                if (action == 6)
                {
                    q = Quaternion.Euler(90f, 0, 0);
                }
                else if (action == 7)
                {
                    q = Quaternion.Euler(-90f, 0, 0);
                }
                else if (action == 8)
                {
                    q = Quaternion.Euler(0, 90f, 0);
                }
                else if (action == 9)
                {
                    q = Quaternion.Euler(0, -90f, 0);
                }
                else if (action == 10)
                {
                    q = Quaternion.Euler(0, 0, 90f);
                }
                else if (action == 11)
                {
                    q = Quaternion.Euler(0, 0, -90f);
                }
                // Only the position is rotated about the pivot; the object's own rotation is left
                // as it was.
                obj.transform.position = roundpos + q * (obj.transform.position - roundpos);
            }
        }
        foreach (Block obj in myblocks)
        {
            Transform tf = obj.transform;
            Vector3 min = tf.position - tf.localScale * 0.5f;
            Vector3 max = tf.position + tf.localScale * 0.5f;

            if (action >= 3 && action <= 5)
            {
                Vector3 p = obj.transform.position;
                if (action == 3)
                {
                    p.x = roundpos.x - (p.x - roundpos.x);
                }
                else if (action == 4)
                {
                    p.y = roundpos.y - (p.y - roundpos.y);
                }
                else if (action == 5)
                {
                    p.z = roundpos.z - (p.z - roundpos.z);
                }
                // Mirroring moves a block's centre only; its size is unchanged.
                obj.transform.position = p;

                min = tf.position - tf.localScale * 0.5f;
                max = tf.position + tf.localScale * 0.5f;
            }
            if (action > 5)
            {
                Quaternion q = Quaternion.Euler(90f, 0, 0);
                if (action == 6)
                {
                    q = Quaternion.Euler(90f, 0, 0);
                }
                else if (action == 7)
                {
                    q = Quaternion.Euler(-90f, 0, 0);
                }
                else if (action == 8)
                {
                    q = Quaternion.Euler(0, 90f, 0);
                }
                else if (action == 9)
                {
                    q = Quaternion.Euler(0, -90f, 0);
                }
                else if (action == 10)
                {
                    q = Quaternion.Euler(0, 0, 90f);
                }
                else if (action == 11)
                {
                    q = Quaternion.Euler(0, 0, -90f);
                }
                // Both corners are rotated and then sorted per axis, which keeps the block
                // axis-aligned. Example: corners (0,0,0) and (2,1,1), rotated 90 degrees on y
                // about the origin, become (0,0,0) and (1,1,-2). That gives min (0,0,-2), max
                // (1,1,0) and size (1,1,2).
                min = roundpos + q * (min - roundpos);
                max = roundpos + q * (max - roundpos);

                Vector3 minp = MapEditor.Rounden(Vector3.Min(min, max));
                Vector3 maxp = MapEditor.Rounden(Vector3.Max(min, max));
                tf.position = (maxp + minp) * 0.5f;
                // resize applies the new extent as the scale, clamped to at least 1 on each axis.
                obj.resize(maxp - minp);
            }
        }

        myobjects.Clear();
        myblocks.Clear();
    }
}
