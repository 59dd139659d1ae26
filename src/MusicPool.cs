/*
 * Music picker that plays tracks in shuffled order. Create copies the source asset's track list
 * twice. Get draws random tracks without repeats until the list is empty, then refills it from the
 * copy.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class MusicPool : ScriptableObject
{
    [SerializeField]
    List<AudioClip> tracks = new List<AudioClip>();
    List<AudioClip> c_tracks = new List<AudioClip>();

    public static MusicPool Create(MusicPool source)
    {
        var pool = CreateInstance<MusicPool>();
        pool.tracks = new List<AudioClip>(source.tracks);
        pool.c_tracks = new List<AudioClip>(source.tracks);
        return pool;
    }

    public AudioClip Get()
    {
        // The refill happens before the draw, so the call after the last track has gone out still
        // returns a track.
        if (tracks.Count == 0)
        {
            tracks.AddRange(c_tracks);
        }

        var track = tracks.GetRandomElement();
        tracks.Remove(track);
        return track;
    }
}
