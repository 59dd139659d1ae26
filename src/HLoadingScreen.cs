/*
 * Shows a full-screen black overlay with a localized loading tag, a progress number and an
 * HJourney built from ten primary-colour entries. UpdateProgress shows values below 100. At 100 or
 * more it starts a fade-out transition on the parent and destroys the screen, after which the
 * screen no longer exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HLoadingScreen : MonoBehaviour
{
    private HLabel progress;

    public static HLoadingScreen Create(Transform parent)
    {
        HLoadingScreen screen = new GameObject("HLoadingScreen").AddComponent<HLoadingScreen>();
        screen.transform.SetParent(parent, false);
        screen.Init();
        return screen;
    }

    private void Init()
    {
        Image image = gameObject.AddComponent<Image>();
        image.color = Color.black;
        // Sized from the pixel screen size at creation, so it doesn't follow later resizes.
        image.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);

        string text = Singleton<StringPool>.Instance.Get("UI", "tagLoading");
        HLabel tag = HLabel.CreateLabel(transform, text, HLabel.Alignments.Left);
        // The tag is left-aligned with its pivot on the left edge, so moving it back by its width
        // plus 5 makes it end 5 units before the progress label at x 330.
        tag.transform.localPosition = new Vector2(330f, -200f) - Vector2.right * (5f + tag.Width);

        progress = HLabel.CreateLabel(transform, string.Empty, HLabel.Alignments.Left);
        progress.transform.localPosition = new Vector2(330f, -200f);

        List<Color> colors = new List<Color>();
        for (int i = 0; i < 10; i++)
        {
            colors.Add(Colors.UIPrimary.Color);
        }

        HJourney.Create(transform, colors);
    }

    public void UpdateProgress(int val)
    {
        if(val >= 100)
        {
            HTransition.Create(transform.parent, HTransition.Types.FadeOut, 6f, null, true);
            Destroy(gameObject);
        }
        else
        {
            progress.SetValue(val);
        }
    }
}
