// Stand-in for Windows' speech synthesizer: espeak-ng renders the speech and aplay plays it on ALSA's default device.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace System.Speech.Synthesis
{
    public class SpeechSynthesizer : IDisposable
    {
        private String voice = "";

        // The wave file's path, "" for the default audio device, null for no output.
        private String output = "";

        public Int32 Rate { get; set; }

        public Int32 Volume { get; set; } = 100;

        public event EventHandler SpeakCompleted;

        public void SelectVoice(String name)
        {
            // The real class throws ArgumentException for a voice that is not installed, but this
            // stub throws InvalidOperationException with espeak-ng's error text.
            Run("espeak-ng", "-q", "-v", name, "");
            voice = name;
        }

        public void SetOutputToDefaultAudioDevice()
        {
            output = "";
        }

        public void SetOutputToWaveFile(String path)
        {
            output = path;
        }

        public void SetOutputToNull()
        {
            output = null;
        }

        public void Speak(String textToSpeak)
        {
            if (output == null) return;

            String wave = output == "" ? Path.GetTempFileName() : output;
            // Rate gets no -10 to 10 range check here, unlike the real class. It becomes espeak-ng
            // words per minute, so 0 gives 175 and 10 gives 265.
            List<String> arguments = new List<String> { "-w", wave, "-s", (175 + Rate * 9).ToString(), "-a", Volume.ToString() };
            if (voice != "")
            {
                arguments.AddRange(new String[] { "-v", voice });
            }
            arguments.AddRange(new String[] { "--", textToSpeak });
            Run("espeak-ng", arguments.ToArray());

            if (output == "")
            {
                try
                {
                    Run("aplay", "-q", wave);
                }
                finally
                {
                    File.Delete(wave);
                }
            }
        }

        public void SpeakAsync(String textToSpeak)
        {
            Task.Run(() =>
            {
                Speak(textToSpeak);
                SpeakCompleted?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Dispose()
        {
            output = null;
        }

        // Runs a program apart from this process's standard input and throws with its error text when it fails.
        private static void Run(String program, params String[] arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments);
            info.RedirectStandardInput = true;
            info.RedirectStandardError = true;

            using (Process process = Process.Start(info))
            {
                process.StandardInput.Close();
                String error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(error.Trim());
                }
            }
        }
    }
}
