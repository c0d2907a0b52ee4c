/*
 * Each frame, keeps this UI container as tall as its tallest board and leaves its width unchanged;
 * with no boards the height becomes 0.
 */
using UnityEngine;

public class BoardContainer : MonoBehaviour
{
    RectTransform rtr;

    public RectTransform[] boards;

    void Awake()
    {
        rtr = GetComponent<RectTransform>();
    }

    void Update()
    {
        float maxy = 0;
        foreach(RectTransform board in boards)
        {
            maxy = Mathf.Max(maxy, board.sizeDelta.y);
        }
        rtr.sizeDelta = new Vector2(rtr.sizeDelta.x, maxy);
    }
}
