using System;
using System.IO;
using System.Media;

namespace MasterCleaner.Services
{
    /// <summary>The robot's recorded voice and sounds: WAV files next to the exe, in
    /// Voice\LANG\GENDER\ID.wav and Sounds\NAME.wav. The recordings are not part of the
    /// source; a missing file stays silent.</summary>
    public static class VoiceService
    {
        static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        static SoundPlayer playing;   // kept so the sound is not collected while it plays

        /// <summary>Plays the recorded clip; false when voice is off or there is no clip.</summary>
        public static bool Say(AssistantPrefs prefs, string voiceId)
        {
            if (!prefs.VoiceOn || string.IsNullOrEmpty(voiceId)) return false;
            return Play(Path.Combine(Folder, "Voice", prefs.VoiceLang ?? "bn", prefs.VoiceGender ?? "female", voiceId + ".wav"));
        }

        public static void Sfx(AssistantPrefs prefs, string name)
        {
            if (prefs.SoundOn) Play(Path.Combine(Folder, "Sounds", name + ".wav"));
        }

        static bool Play(string file)
        {
            if (!File.Exists(file)) return false;
            try
            {
                playing = new SoundPlayer(file);
                playing.Play();
                return true;
            }
            catch (Exception ex)
            {
                AppPaths.Log("sound " + file + ": " + ex.Message);
                return false;
            }
        }
    }
}
