/*
 * Fills one leaderboard row from a Steam entry and a details array. It shows rank, persona name,
 * score and two detail values, and hides the player avatar. The local user's row is highlighted,
 * the Open animation is triggered and a click sound plays. Awake captures the background colour
 * before Init so other rows keep it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScoreEntry : MonoBehaviour {

    [SerializeField]
    TextMeshProUGUI labelRank;
    [SerializeField]
    TextMeshProUGUI labelName;
    [SerializeField]
    TextMeshProUGUI labelScore;
    [SerializeField]
    TextMeshProUGUI labelLevel;
    [SerializeField]
    TextMeshProUGUI labelLoop;
    [SerializeField]
    Image playerAvatar;
    [SerializeField]
    Image shipAvatar;

    Texture2D playerAvatarRaw;

    Color baseColor;
    Image background;

    Steamworks.LeaderboardEntry_t entry;

    void Awake() {
        background = GetComponent<Image>();
        baseColor = background.color;
    }

    public void Init(Steamworks.LeaderboardEntry_t entry, int[] entryDetails) {
        this.entry = entry;

        labelRank.text = "#" + entry.m_nGlobalRank.ToString();
        labelName.text = Steamworks.SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);
        labelScore.text = entry.m_nScore.ToString();
        // entryDetails must hold at least two values; element 0 is shown with a C prefix and
        // element 1 with an L prefix.
        labelLevel.text = "C" + entryDetails[0].ToString();
        labelLoop.text = "L" + entryDetails[1].ToString();
        playerAvatar.enabled = false;

        // The local player's row is drawn white but keeps the original alpha; other rows keep the
        // colour captured in Awake.
        background.color = entry.m_steamIDUser.m_SteamID == Steamworks.SteamUser.GetSteamID().m_SteamID ? Color.white.SetAlpha(baseColor.a) : baseColor;
        GetComponent<Animator>().SetTrigger("Open");
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("Click 03");
    }
}
