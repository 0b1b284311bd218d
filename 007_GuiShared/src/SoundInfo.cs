/*
 * Carries one sound request. The first constructor gives a sound file, optional text and a play
 * option. The second builds a language-change sentinel with only NewLanguage set, so SoundFile,
 * TextToSpeak and PlayOption keep their default values.
 */
using ToolControlSystem.Enums;

namespace GuiShared
{
    public class SoundInfo
    {
        public enum PlayOptions { Once, Nag, ForceNag, OnlyIfNag }

        public SoundFiles SoundFile { get; }

        public string TextToSpeak { get; }

        public PlayOptions PlayOption { get; }

        public bool IsLanguageChangeSentinel { get; }

        public Languages NewLanguage { get; }

        public SoundInfo(SoundFiles soundFile, string customText = null, PlayOptions playOption = PlayOptions.Once)
        {
            SoundFile = soundFile;
            TextToSpeak = customText;
            PlayOption = playOption;
            IsLanguageChangeSentinel = false;
        }

        public SoundInfo(Languages newLanguage)
        {
            NewLanguage = newLanguage;
            IsLanguageChangeSentinel = true;
        }
    }
}
