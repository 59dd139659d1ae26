/*
 * Inspector-set data for one chapter: location name, loading image, backdrop settings, soundscape
 * and musicscape, four reverb zones, and separate lists of level parameters for regular and bonus
 * levels.
 */
using UnityEngine;
using System.Collections.Generic;

#region Main Class
public class Chapter : MonoBehaviour
{
    public string location;

    public Sprite loadingImage;

    public BackdropParams backdropParams;

    public Soundscape soundscape;

    public Musicscape musicscape;

    public AudioReverbZone enviroReverb;

    public AudioReverbZone wallReverb;

    public AudioReverbZone roomReverb;

    public AudioReverbZone roomWallReverb;

    public List<LevelParams> levelParams = new List<LevelParams>();

    public List<LevelParams> bonusLevelParams = new List<LevelParams>();
}
#endregion// Main Class
