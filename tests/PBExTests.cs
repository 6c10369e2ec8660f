/*
 * Calls PBEx the way a native caller would, with native strings, pointer arrays and output
 * buffers. Error checks read the UTF-16 text PBEx leaves in the buffer. The recognition test sets
 * standard input with Console.SetIn, which the recognizer stub reads as speech.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

public class PBExTests
{
    [Fact]
    public void TextToSpeakerPlaysOnTheSpeakerBeforeReturning()
    {
        File.Delete("speaker.wav");

        Assert.Equal(0, PBEx.TextToSpeaker("Hello", "", 0, 100, 0, IntPtr.Zero, 0));

        // Skipping the 44-byte canonical RIFF/WAVE header leaves only sample data, so a nonzero
        // byte means the output was not pure silence.
        Assert.Contains(File.ReadAllBytes("speaker.wav").Skip(44), b => b != 0);
    }

    [Fact]
    public void UnknownVoiceReturnsTheMessageLength()
    {
        IntPtr buffer = Marshal.AllocHGlobal(4096);

        Int32 length = PBEx.TextToSpeaker("Hello", "no such voice", 0, 100, 0, buffer, 4096);

        String message = Marshal.PtrToStringUni(buffer);
        Assert.Contains("voice does not exist", message);
        // The returned length counts the whole message in UTF-16 bytes, including the terminator,
        // so a 30-character message gives 62.
        Assert.Equal(Encoding.Unicode.GetByteCount(message + "\0"), length);

        // A longer message is cut to ErrorOutputSize bytes, and nothing past them is written.
        Assert.Equal(length, PBEx.TextToAudioFile("Hello", "no such voice", 0, 100, "cut.wav", buffer, 8));
        // Eight bytes fit four UTF-16 characters: three of text plus a terminator. The return
        // value is still the full message length.
        Assert.Equal(message.Substring(0, 3), Marshal.PtrToStringUni(buffer));
        Assert.Equal(message.Substring(4), Marshal.PtrToStringUni(buffer + 8));
        Marshal.FreeHGlobal(buffer);
    }

    [Fact]
    public void TextToAudioFileWritesAWaveThatSpeedShortens()
    {
        Assert.Equal(0, PBEx.TextToAudioFile("Hello there", "", 0, 100, "normal.wav", IntPtr.Zero, 0));
        Assert.Equal(0, PBEx.TextToAudioFile("Hello there", "", 10, 100, "fast.wav", IntPtr.Zero, 0));

        Assert.Equal("RIFF", Encoding.ASCII.GetString(File.ReadAllBytes("normal.wav"), 0, 4));
        Assert.True(new FileInfo("fast.wav").Length < new FileInfo("normal.wav").Length);
    }

    [Fact]
    public void RecognizesAWordBeforeTheNullEntry()
    {
        IntPtr[] words = { Marshal.StringToHGlobalUni("yes"), IntPtr.Zero, Marshal.StringToHGlobalUni("no") };
        IntPtr wordArray = Marshal.AllocHGlobal(IntPtr.Size * words.Length);
        Marshal.Copy(words, 0, wordArray, words.Length);
        IntPtr buffer = Marshal.AllocHGlobal(4096);
        Console.SetIn(new StringReader("no\nyes\n"));

        // The count of 3 includes the null entry and the "no" after it. The test expects the list
        // to end at the null, so the typed "no" goes unmatched and "yes" is the first word
        // recognized.
        Assert.Equal(0, PBEx.SpeechRecognition(wordArray, 3, buffer, 4096));
        Assert.Equal(1, PBEx.WaitSpeechRecognition(buffer));

        Assert.Equal("yes", Marshal.PtrToStringUni(buffer));
    }
}
