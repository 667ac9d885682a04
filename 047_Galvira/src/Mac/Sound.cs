/*
 * Plays an audio file as a user-interface system sound and keeps it in a static field. When
 * playback ends, the completion callback removes its handler, closes the sound and clears the
 * field.
 */
using AudioToolbox;
using AppKit;
using CoreFoundation;
using System.Runtime.CompilerServices;

namespace Galvira.Mac
{
    public static class Sound
    {
        private static SystemSound g_aSound;

        public static void Play(string sAudioFile)
        {
            g_aSound = SystemSound.FromFile(sAudioFile);
            // If the file cannot be loaded, nothing plays and no completion callback is
            // registered.
            if (g_aSound != null)
            {
                g_aSound.IsUISound = true;
                CFRunLoop currentRunLoop = null;
                g_aSound.AddSystemSoundCompletion(() => {
                    _SoundCompletion();
                }, currentRunLoop);
                g_aSound.PlaySystemSound();
            }
        }

        static void _SoundCompletion()
        {
            if (g_aSound != null)
            {
                try
                {
                    g_aSound.RemoveSystemSoundCompletion();
                    g_aSound.Close();
                }
                catch { }

                g_aSound = null;
            }
        }
    }
}
