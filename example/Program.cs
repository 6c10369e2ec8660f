/*
 * Sends the command-line arguments through PBEx as native memory in four steps: speak aloud, save
 * to a wave file, start recognition over the word list, then wait for a word. One 4096-byte native
 * buffer serves every call and holds either error text or, after a wait that returns 1, the
 * recognized word.
 */
using System;
using System.Runtime.InteropServices;

// Does a native caller's part: [Text] [Voice] [SaveFilePath] [Word]...
class Program
{
    static void Main(String[] args)
    {
        IntPtr text = Marshal.StringToHGlobalUni(args[0]);
        IntPtr voice = Marshal.StringToHGlobalUni(args[1]);
        // There is one pointer-sized slot for each argument after the third, so five arguments
        // give two slots.
        IntPtr words = Marshal.AllocHGlobal(IntPtr.Size * (args.Length - 3));
        for (Int32 i = 3; i < args.Length; i++)
        {
            Marshal.WriteIntPtr(words, (i - 3) * IntPtr.Size, Marshal.StringToHGlobalUni(args[i]));
        }
        IntPtr buffer = Marshal.AllocHGlobal(4096);

        Print("TextToSpeaker", PBEx.TextToSpeaker(Marshal.PtrToStringUni(text), Marshal.PtrToStringUni(voice), 0, 100, 0, buffer, 4096), buffer);
        Print("TextToAudioFile", PBEx.TextToAudioFile(Marshal.PtrToStringUni(text), Marshal.PtrToStringUni(voice), 0, 100, args[2], buffer, 4096), buffer);
        Print("SpeechRecognition", PBEx.SpeechRecognition(words, args.Length - 3, buffer, 4096), buffer);
        if (PBEx.WaitSpeechRecognition(buffer) == 1)
        {
            Console.WriteLine("WaitSpeechRecognition: recognized \"" + Marshal.PtrToStringUni(buffer) + "\"");
        }
        else
        {
            Console.WriteLine("WaitSpeechRecognition: failed");
        }
    }

    static void Print(String call, Int32 result, IntPtr buffer)
    {
        // A result of 0 means success, and any other result is taken to mean the buffer now holds
        // a UTF-16 error message.
        Console.WriteLine(call + ": " + (result == 0 ? "success" : Marshal.PtrToStringUni(buffer)));
    }
}
