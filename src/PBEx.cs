/*
 * Exposes static entry points, taking UTF-16 string pointers and caller-owned buffers, that speak
 * text through the default audio device, render it into a wave file, or recognize spoken words
 * from a given list. The reporting methods return 0 on success; on an exception they write the
 * message as a null-terminated UTF-16 string into the error buffer and return its full byte
 * length, which exceeds the buffer size when the message was cut. Recognition takes two calls:
 * SpeechRecognition loads a grammar and hooks a handler that fills two static fields, then
 * WaitSpeechRecognition polls those fields and hands the word back.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Speech;
using System.Speech.Synthesis;
using System.Speech.Recognition;

class PBEx
{
    /// <summary>
    /// Set to 1 by the recognition handler and reset to 0 by WaitSpeechRecognition, so each
    /// recognition is handed out once; a second one before the wait reads it just overwrites the
    /// word.
    /// </summary>
    public static Int32 IsSpeechRecognition = 0;
    /// <summary>
    /// Text of the most recent recognition.
    /// </summary>
    public static String SpeechRecognitionWord = "";

    /**************************************************
     * TextToSpeaker
     * [Text] [Voice] [Speed] [Volume]
     * [Asynchronous]
     * [ErrorOutput] [ErrorOutputSize]
     * [return] 0, or the byte length of the error message
    **************************************************/
    public static Int32 TextToSpeaker([MarshalAs(UnmanagedType.LPWStr)]String Text, [MarshalAs(UnmanagedType.LPWStr)]String Voice, Int32 Speed, Int32 Volume, Int32 Asynchronous,
                                        IntPtr ErrorOutput, Int32 ErrorOutputSize)
    {
        try
        {
            SpeechSynthesizer speech = new SpeechSynthesizer();
            speech.SetOutputToDefaultAudioDevice();

            // Rate takes -10 to 10 and Volume 0 to 100; values outside these throw and end up in
            // the error buffer.
            speech.Rate = Speed;
            speech.Volume = Volume;

            // An empty name keeps the synthesizer's default voice; a name that can't be selected
            // throws into the error path.
            if (Voice != "")
            {
                speech.SelectVoice(Voice);
            }

            if (Asynchronous == 0)
            {
                // Speak blocks until the whole text has been played.
                speech.Speak(Text);
                speech.Dispose();
            }
            else
            {
                // Returns before speaking finishes; the synthesizer is released when it does.
                speech.SpeakCompleted += (sender, e) => speech.Dispose();
                speech.SpeakAsync(Text);
            }
            return 0;
        }
        catch (Exception error)
        {
            // UTF-16 with a terminating null; a 10-character message gives 22 bytes. At most
            // ErrorOutputSize bytes are written: a longer message is cut short, still ending in a null.
            byte[] bt = Encoding.Unicode.GetBytes(error.Message + "\0");
            // Rounding down to even keeps whole UTF-16 units: with ErrorOutputSize 7 and the
            // message "abcdef" (14 bytes), 6 bytes are copied, then the last unit is overwritten
            // by a null, leaving "ab".
            Int32 length = Math.Min(bt.Length, ErrorOutputSize / 2 * 2);

            Marshal.Copy(bt, 0, ErrorOutput, length);
            if (length > 0) Marshal.WriteInt16(ErrorOutput, length - 2, 0);

            // The full length is returned, not the copied length.
            return bt.Length;
        }
    }

    /**************************************************
     * TextToAudioFile
     * [Text] [Voice] [Speed] [Volume]
     * [SaveFilePath] [ErrorOutput] [ErrorOutputSize]
     * [return] 0, or the byte length of the error message
    **************************************************/
    public static Int32 TextToAudioFile([MarshalAs(UnmanagedType.LPWStr)]String Text, [MarshalAs(UnmanagedType.LPWStr)]String Voice, Int32 Speed, Int32 Volume, 
                                          [MarshalAs(UnmanagedType.LPWStr)]String SaveFilePath, IntPtr ErrorOutput, Int32 ErrorOutputSize)
    {
        try
        {
            using SpeechSynthesizer speech = new SpeechSynthesizer();
            speech.SetOutputToDefaultAudioDevice();

            speech.Rate = Speed;
            speech.Volume = Volume;

            if (Voice != "")
            {
                speech.SelectVoice(Voice);
            }

            // Replaces the default device set earlier, so Speak writes into the file instead of
            // playing.
            speech.SetOutputToWaveFile(SaveFilePath);

            speech.Speak(Text);

            // Detaches the file from the synthesizer before the using block disposes it.
            speech.SetOutputToNull();

            return 0;
        }
        catch (Exception error)
        {
            byte[] bt = Encoding.Unicode.GetBytes(error.Message + "\0");
            Int32 length = Math.Min(bt.Length, ErrorOutputSize / 2 * 2);

            Marshal.Copy(bt, 0, ErrorOutput, length);
            if (length > 0) Marshal.WriteInt16(ErrorOutput, length - 2, 0);

            return bt.Length;
        }
    }

    /**************************************************
     * SpeechRecognition
     * [WordArray] [WordArraySize]
     * [ErrorOutput] [ErrorOutputSize]
     * [return] 0, or the byte length of the error message
    **************************************************/
    public static Int32 SpeechRecognition(IntPtr WordArray, Int32 WordArraySize, IntPtr ErrorOutput, Int32 ErrorOutputSize)
    {
        try
        {
            SpeechRecognizer speechRecognizer = new SpeechRecognizer();
            Choices choices = new Choices();

            IntPtr strPtr;

            // WordArray holds pointers to null-terminated UTF-16 strings; reading stops after
            // WordArraySize entries or at the first null pointer, so size 5 with a null third
            // entry adds two words.
            for (Int32 i = 0; i < WordArraySize; i++)
            {
                strPtr = (IntPtr)Marshal.PtrToStructure(WordArray, typeof(IntPtr));
                if (strPtr == IntPtr.Zero) break;

                choices.Add(Marshal.PtrToStringUni(strPtr));

                // Steps one pointer width, 8 bytes in a 64-bit process.
                WordArray = new IntPtr(WordArray.ToInt64() + IntPtr.Size);
            }

            GrammarBuilder grammarBuilder = new GrammarBuilder();

            grammarBuilder.Append(choices);

            // The grammar matches exactly one of the listed words.
            Grammar grammar = new Grammar(grammarBuilder);

            speechRecognizer.LoadGrammar(grammar);

            // The handler runs on later recognitions, after this method has returned.
            speechRecognizer.SpeechRecognized
                            +=
                new EventHandler<SpeechRecognizedEventArgs>(
                    (sender, e) =>
                    {
                        SpeechRecognitionWord = e.Result.Text;
                        IsSpeechRecognition = 1;
                    });

            return 0;
        }
        catch (Exception error)
        {
            byte[] bt = Encoding.Unicode.GetBytes(error.Message + "\0");
            Int32 length = Math.Min(bt.Length, ErrorOutputSize / 2 * 2);

            Marshal.Copy(bt, 0, ErrorOutput, length);
            if (length > 0) Marshal.WriteInt16(ErrorOutput, length - 2, 0);

            return bt.Length;
        }
    }

    /**************************************************
     * WaitSpeechRecognition
     * [RecognizedWord]
     * [return] 1 on recognition, 0 on failure
    **************************************************/
    public static Int32 WaitSpeechRecognition(IntPtr RecognizedWord)
    {
        try
        {
            // Polls every 100 ms with no timeout; it returns only after a recognition or an
            // exception.
            while (true)
            {
                if (IsSpeechRecognition == 1)
                {
                    IsSpeechRecognition = 0;
                    byte[] bt = Encoding.Unicode.GetBytes(SpeechRecognitionWord + "\0");

                    // Copies the word plus its null, so the buffer needs two bytes per character
                    // plus two, 8 for "yes".
                    Marshal.Copy(bt, 0, RecognizedWord, bt.Length);

                    return 1;
                }

                Thread.Sleep(100);
            }
        }
        catch (Exception)
        {
            return 0;
        }
    }
}
