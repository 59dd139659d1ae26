/*
 * Shows a page of up to ten Steam leaderboard rows with avatars, plus three buttons that re-query
 * the current board globally, around the user or among friends. Display and the buttons request
 * scores from SteamHelper with DisplayEntries as the callback. DisplayEntries clears the existing
 * rows and restarts the LoadEntries coroutine, stopping any earlier one. The coroutine handles
 * entries one by one: it starts an avatar download and waits if the image isn't ready, then copies
 * the RGBA pixels into a 32 by 32 texture, flips it vertically and creates an HScoreEntry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class HLeaderboard : MonoBehaviour
{
    private const int entriesPerPage = 10;
    private Transform entryRoot;
    private string leaderboardName = "Global";
    private Coroutine loadRoutine;
    private bool waitingForAvatar;
    private int avatarIndex;
    /// <summary>
    /// One buffer is shared by all entries and overwritten for each avatar.
    /// </summary>
    private byte[] avatarBuffer = new byte[8 * 1024];
    /// <summary>
    /// Static, so every leaderboard instance shares these 16 ints. LoadEntries asks for up to 5
    /// details per entry.
    /// </summary>
    private static int[] entryDetails = new int[2 * 4 * 2];

    public static HLeaderboard Create(Transform parent)
    {
        HLeaderboard browser = new GameObject("Leaderboard").AddComponent<HLeaderboard>();
        browser.transform.SetParent(parent, false);
        browser.Init();
        return browser;
    }

    private void Init()
    {
        entryRoot = new GameObject("Entries").transform;
        entryRoot.SetParent(transform, false);
        VerticalLayoutGroup layout = entryRoot.gameObject.AddComponent<VerticalLayoutGroup>();
        layout.childAlignment = TextAnchor.UpperCenter;
        layout.spacing = 0f;
        layout.childControlHeight = false;
        layout.childControlWidth = false;
        layout.childForceExpandHeight = false;
        layout.childForceExpandWidth = false;
        entryRoot = layout.transform;
        entryRoot.GetComponent<RectTransform>().sizeDelta = UIData.leaderboardSize;

        RectTransform buttons = new GameObject("Buttons").AddComponent<RectTransform>();
        buttons.SetParent(transform, false);
        buttons.transform.localPosition = Vector3.down * 125f;
        buttons.sizeDelta = new Vector2(300f, 100f);

        HorizontalLayoutGroup group = buttons.gameObject.AddComponent<HorizontalLayoutGroup>();
        group.childAlignment = TextAnchor.MiddleCenter;
        group.spacing = 0f;
        group.childControlHeight = false;
        group.childControlWidth = false;
        group.childForceExpandHeight = false;
        group.childForceExpandWidth = false;
        group.spacing = 10f;

        // The ids 0, 1 and 2 given here select the matching cases in OnButtonClicked.
        HButton global = HButton.Create(buttons, 0, "Global", OnButtonClicked);
        global.SetSize(new Vector2(100f, 20f) / 2);

        HButton regional = HButton.Create(buttons, 1, "You", OnButtonClicked);
        regional.SetSize(new Vector2(100f, 20f) / 2);

        HButton friends = HButton.Create(buttons, 2, "Friends", OnButtonClicked);
        friends.SetSize(new Vector2(100f, 20f) / 2);
    }

    private void OnButtonClicked(int action)
    {
        switch (action)
        {
            case 0:
                // The filter buttons query the board Display was last given, "Global" before that.
                SteamHelper.GetLeaderboardScores(leaderboardName, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 0, entriesPerPage, DisplayEntries);
                break;

            case 1:
                SteamHelper.GetLeaderboardScores(leaderboardName, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 0, entriesPerPage, DisplayEntries);
                break;

            case 2:
                SteamHelper.GetLeaderboardScores(leaderboardName, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 0, entriesPerPage, DisplayEntries);
                break;

        }
    }

    public void Display(string leaderboard)
    {
        leaderboardName = leaderboard;
        SteamHelper.GetLeaderboardScores(leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 0, entriesPerPage, DisplayEntries);
    }

    private void DisplayEntries(LeaderboardScoresDownloaded_t entries)
    {
        // The callback can arrive after this object is destroyed. Unity's bool conversion treats a
        // destroyed transform as false, so the late result is dropped.
        if (!entryRoot) { return; }

        for (int i = entryRoot.childCount - 1; i >= 0; i--)
        {
            Destroy(entryRoot.GetChild(i).gameObject);
        }

        // Stopping the earlier coroutine keeps a slow avatar wait from adding stale rows to the
        // new list.
        if (loadRoutine != null) { StopCoroutine(loadRoutine); }
        loadRoutine = StartCoroutine(LoadEntries(entries));
    }

    private IEnumerator LoadEntries(LeaderboardScoresDownloaded_t entries)
    {
        // Rows are capped at entriesPerPage even when Steam returned more.
        var numEntries = Mathf.Min(entries.m_cEntryCount, entriesPerPage);
        for (int e = 0; e < numEntries; e++)
        {
            LeaderboardEntry_t entry = new LeaderboardEntry_t();
            SteamUserStats.GetDownloadedLeaderboardEntry(entries.m_hSteamLeaderboardEntries, e, out entry, entryDetails, 5);
            string userName = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);

            waitingForAvatar = true;
            // Setting the flag before the request makes any callback that clears it count, and
            // then the size check decides whether waiting is needed.
            avatarIndex = SteamHelper.DownloadAvatarImage(entry.m_steamIDUser, OnAvatarDownloaded);
            uint width = 0;
            uint height = 0;
            // When the size is already known, the image is cached and the loop below is skipped.
            // Otherwise the coroutine polls each frame until OnAvatarDownloaded clears the flag.
            waitingForAvatar = !SteamUtils.GetImageSize(avatarIndex, out width, out height);

            while (waitingForAvatar)
            {
                yield return null;
            }

            SteamUtils.GetImageRGBA(avatarIndex, avatarBuffer, avatarBuffer.Length);
            // The texture is always 32 by 32, whatever size GetImageSize reported.
            Texture2D avatar = new Texture2D(32, 32, TextureFormat.RGBA32, true);
            avatar.LoadRawTextureData(avatarBuffer);
            avatar.Apply();
            // Unity treats the first row of raw data as the bottom, so the rows are mirrored to
            // put the first buffer row at the top.
            avatar = FlipTexture(avatar);
            Sprite sprite = Sprite.Create(avatar, new Rect(Vector2.zero, Vector2.one * 32), Vector2.one * 0.5f);
            HScoreEntry.Create(entry.m_nGlobalRank, userName, sprite, entry.m_nScore, entryDetails, entryRoot);
        }
    }

    private void OnAvatarDownloaded()
    {
        waitingForAvatar = false;
    }

    private static Texture2D FlipTexture(Texture2D original)
    {
        Texture2D flipped = new Texture2D(original.width, original.height);

        int xN = original.width;
        int yN = original.height;

        for (int i = 0; i < xN; i++)
        {
            for (int j = 0; j < yN; j++)
            {
                // Column stays the same and the row is reversed. With height 32, row 0 goes to 31
                // and row 31 goes to 0.
                flipped.SetPixel(i, yN - j - 1, original.GetPixel(i, j));
            }
        }
        flipped.Apply();

        return flipped;
    }
}
