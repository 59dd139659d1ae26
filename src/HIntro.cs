/*
 * Timed mission intro. It plays the location's intro sound at once, adds a mission number title
 * after one second and a localized location label after two, and destroys itself after six seconds
 * of unpaused time with an end sound. While the game is paused, the whole group is hidden and the
 * countdown stops.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class HIntro : MonoBehaviour
{
    private Level level;
    private int levelCount;

    private float lifetime;

    private CanvasGroup group;

    private HLabel title;
    private HLabel location;

    public static HIntro Create (Transform parent, int levelCount, Level level)
    {
        var a = new GameObject("HIntro").AddComponent<HIntro>();

        a.transform.SetParent (parent, false);
        // The intro sits 50 units below the parent's origin.
        a.transform.localPosition += Vector3.down * 50;

        a.Init(levelCount, level);

        return a;
    }

    private void Init (int levelCount, Level level)
    {
        this.level = level;
        this.levelCount = levelCount;

        lifetime = 6;

        group = gameObject.AddComponent<CanvasGroup>();
        group.interactable = false;
        // The intro never takes input or blocks clicks on controls beneath it.
        group.blocksRaycasts = false;

        // Invoke finds these methods by name, so renaming them breaks the delayed labels.
        Invoke("DoMissionLabel", 1);
        Invoke("DoLocationLabel", 2);

        MasterAudio.PlaySoundAndForget(level.location.introSound);
    }

    private void Update ()
    {
        group.alpha = GameManager.IsPaused ? 0 : 1;

        // The labels exist only after their Invoke has fired, so each one is checked first.
        if (title)
        {
            title.enabled = !GameManager.IsPaused;
        }

        if (location)
        {
            location.enabled = !GameManager.IsPaused;
        }
        
        if (!GameManager.IsPaused)
        {
            lifetime -= Time.deltaTime;

            if (lifetime <= 0)
            {
                MasterAudio.PlaySound("Message End");

                Destroy(gameObject);
            }
        }
    }

    private void DoMissionLabel ()
    {
        title = HLabel.CreateValue(transform, HLabel.Alignments.Center);
        title.SetText("MISSION " + levelCount, 0.125f);
    }

    private void DoLocationLabel ()
    {
        string str = Singleton<StringPool>.Instance.Get("Level", level.location.name);

        location = HLabel.CreateLabel(transform, string.Empty, HLabel.Alignments.Center);
        location.SetText(str, 0.5f);

        // The location label sits 15 units below the title.
        location.transform.localPosition += Vector3.down * 15;
    }
}
