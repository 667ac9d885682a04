/*
 * Plays the sound mapped to an online docket event. It does nothing when sound is disabled locally
 * or when the event maps to no sound name.
 */
using System;

using AppKit;

using Galvira.FinModel;
using Galvira.Mac;

namespace Galvira.BankingForms
{
    public static class BankingSounds
    {
		public static void PlaySound(OnlineDocketSound nOnlineDocketSound)
		{
			if (LocalSettings.SoundDisabled)
			{
				return;
			}

			string sSound = OnlineDocketSoundConverter.GetSoundName(nOnlineDocketSound);

			if (String.IsNullOrEmpty(sSound))
			{
				return;
			}

			Sound.Play(sSound);
        }
    }
}
