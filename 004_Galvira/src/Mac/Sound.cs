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
				g_aSound.AddSystemSoundCompletion( _SoundCompletion, aRunLoop );

				g_aSound.PlaySystemSound();
			}
		}

		/// <summary>
		/// Frees the sound after playback; errors while closing are ignored so the reference is
		/// always cleared.
		/// </summary>
		private static void _SoundCompletion()
		{
			if ( g_aSound != null )
			{
				try
				{
					g_aSound.RemoveSystemSoundCompletion();
					g_aSound.Close();
				}
				catch
				{
				}
				g_aSound = null;
			}
		}
	}
}
