/*
 * Pairs a SongType with its intro and main clips, serializable so Unity can save and edit them.
 */
using UnityEngine;

[System.Serializable]
public class MusicSong
{
    public SongType Song;
    public AudioClip ClipIntro;
    public AudioClip ClipMain;
}
