namespace Galvira.Mac
{
	public static class Sound
	{
		/// <summary>
		/// Holds only the most recent sound; a new Play call replaces it before the earlier sound
		/// has finished.
		/// </summary>
		private static AudioToolbox.SystemSound g_aSound;

		/// <summary>
		/// The name is looked up in the main bundle with no type, so it must include any extension
		/// the file has.
		/// </summary>
		public static void Play(string sAudioFile)	// no extension
		{
			g_aSound = AudioToolbox.SystemSound.FromFile(Foundation.NSBundle.MainBundle.PathForResource(sAudioFile, null));

			if (g_aSound != null)
			{
				g_aSound.IsUISound = true;

				// A null run loop lets AudioToolbox call the completion on its default run loop.
				CoreFoundation.CFRunLoop aRunLoop = null;
				AudioToolbox.SystemSound aSound = g_aSound;
				g_aSound.AddSystemSoundCompletion( () => _SoundCompletion( aSound ), aRunLoop );

				g_aSound.PlaySystemSound();
			}
		}

		/// <summary>
		/// Frees the given sound after playback; errors while closing are ignored, and the reference
		/// is cleared when it still holds this sound.
		/// </summary>
		private static void _SoundCompletion(AudioToolbox.SystemSound aSound)
		{
			if ( aSound != null )
			{
				try
				{
					aSound.RemoveSystemSoundCompletion();
					aSound.Close();
				}
				catch
				{
				}
				if ( g_aSound == aSound )
					g_aSound = null;
			}
		}
	}
}
