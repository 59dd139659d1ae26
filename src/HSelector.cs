/*
 * Pops up a grid of HSelectable buttons, one per sprite, with 30x30 cells, a spacing of 5 and
 * three columns. Clicking any button passes its index to the owner, plays the close sound and
 * destroys the selector, so each selector is used for one pick only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class HSelector : MonoBehaviour 
{
    private UnityEngine.UI.GridLayoutGroup grid;
    private Action<int> onClicked;


    public static HSelector Create (Transform parent, List<Sprite> sprites, int selected, Action<int> onClicked)
    {
        HSelector s = new GameObject("Selector").AddComponent<HSelector>();
        s.transform.SetParent(parent, false);
        s.Init(sprites, selected, onClicked);
        return s;
    }

    private void Init(List<Sprite> sprites, int selected, Action<int> onClicked)
    {
        this.onClicked = onClicked;

        grid = new GameObject("Grid").AddComponent<UnityEngine.UI.GridLayoutGroup>();
        grid.transform.SetParent(transform, false);

        grid.cellSize = new Vector2(30, 30);
        grid.spacing = Vector2.one * 5;
        grid.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
        // Three fixed columns, so 7 sprites fill rows of 3, 3 and 1.
        grid.constraintCount = 3;
        grid.childAlignment = TextAnchor.MiddleCenter;

        for(int i = 0; i < sprites.Count; i ++)
        {
            // Only the entry at selected is tinted. An index outside the list, such as -1, tints
            // none.
            HSelectable s = HSelectable.Create(grid.transform, i, i == selected, sprites[i], OnClicked);
        }
    }


    private void OnClicked(int index)
    {
        onClicked(index);
        MasterAudio.PlaySound("Menu Close");
        Destroy(gameObject);
    }


    private void OnExit()
    {
        MasterAudio.PlaySound("Menu Close");
        Destroy(gameObject);
    }
}
