// Stand-in for Windows' shared speech recognizer and its microphone: it hears what is typed, a line of standard input an utterance.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace System.Speech.Recognition
{
    public class Choices
    {
        internal List<String> Words = new List<String>();

        public void Add(params String[] phrases)
        {
            Words.AddRange(phrases);
        }
    }

    public class GrammarBuilder
    {
        internal List<String> Words = new List<String>();

        public void Append(Choices alternateChoices)
        {
            Words.AddRange(alternateChoices.Words);
        }
    }

    public class Grammar
    {
        internal List<String> Words;

        public Grammar(GrammarBuilder builder)
        {
            Words = builder.Words;
        }
    }

    public class RecognitionResult
    {
        public String Text { get; }

        internal RecognitionResult(String text)
        {
            Text = text;
        }
    }

    public class SpeechRecognizedEventArgs : EventArgs
    {
        public RecognitionResult Result { get; }

        internal SpeechRecognizedEventArgs(String text)
        {
            Result = new RecognitionResult(text);
        }
    }

    public class SpeechRecognizer
    {
        public event EventHandler<SpeechRecognizedEventArgs> SpeechRecognized;

        public void LoadGrammar(Grammar grammar)
        {
            TextReader input = Console.In;
            Thread listener = new Thread(() =>
            {
                String line;
                while ((line = input.ReadLine()) != null)
                {
                    // A line matches only if, once trimmed, it equals a grammar word ignoring
                    // case, and the result carries the grammar's spelling. The real recognizer
                    // matches spoken audio instead.
                    String word = grammar.Words.Find(w => String.Equals(w, line.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (word != null)
                    {
                        // Input typed ahead waits until a handler is attached.
                        SpinWait.SpinUntil(() => SpeechRecognized != null);
                        SpeechRecognized(this, new SpeechRecognizedEventArgs(word));
                    }
                }
            });
            listener.IsBackground = true;
            listener.Start();
        }
    }
}
