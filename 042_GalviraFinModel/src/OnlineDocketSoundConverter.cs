namespace Galvira.FinModel
{
    /// <summary>
    /// Converts abstract enum to sound names.
    /// </summary>
    public static class OnlineDocketSoundConverter
    {
        /// <summary>
        /// Convert abstract enum to concrete file name.
        /// </summary>
        public static string GetSoundName(OnlineDocketSound nSound)
        {
            // Sounds not listed return null, which means no sound.
            string sSoundName = null;
            switch (nSound)
            {
                case OnlineDocketSound.FinishSuccess:
                    sSoundName = "finish.wav";
                    break;
                case OnlineDocketSound.FinishWarning:
                    sSoundName = "warning.wav";
                    break;
                case OnlineDocketSound.AttentionNeeded:
                    sSoundName = "ding.wav";
                    break;
            }
            return sSoundName;
        }
    }
}
