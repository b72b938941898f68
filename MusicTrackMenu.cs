/*
 * Builds the menu's three-entry music list, with every entry named "Assault_Sound", and fetches a
 * sound-bank cue for each entry.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using DataContent;
using IxdaTra;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

//------------------------------------------------------------------------------------------
public sealed class MusicTrackMenu : AudioVideoMenu
{
    public MusicTrackMenu() : base()
    { 
    
    }

    //------------------------------------------------------------------------------------------

    public override void LoadMusic()
    {
        // Each call replaces the whole list, so entries from an earlier call are dropped.
        MusicList = new MusicEntry[3];

        for( int i = 0; i < 3; i++ )
        {
            MusicList[i] = new MusicEntry();
        }

        MusicList[0].Name = "Assault_Sound";
        MusicList[1].Name = "Assault_Sound";
        MusicList[2].Name = "Assault_Sound";

        for (int i = 0; i < MusicList.Length; i++)
        {
            // Each GetCue call returns its own Cue instance, so the three entries don't share
            // playback even with the same name.
            MusicList[i].Instance = EndGameEngine.SoundBnk.GetCue(MusicList[i].Name);
        }
    }
}
