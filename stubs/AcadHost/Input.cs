// The host example: the command line's input. Typed lines come from standard input (read on a worker
// thread); lines queued by SendStringToExecute and menu macros come first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace AcadHost
{
    class Input
    {
        readonly LinkedList<string> _queued = new LinkedList<string>();
        readonly Queue<string> _typed = new Queue<string>();
        bool _endOfTyping;

        readonly bool Echo = Console.IsInputRedirected;

        /// <summary>Above 0 while a prompt of a command waits for its answer.</summary>
        public int Prompting;

        public void Start()
        {
            var thread = new Thread(() =>
            {
                var reader = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lock (_typed) _typed.Enqueue(line);
                }
                lock (_typed) _endOfTyping = true;
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Nothing queued, nothing typed, and standard input closed.</summary>
        public bool Ended
        {
            get { lock (_typed) return _endOfTyping && _typed.Count == 0 && _queued.Count == 0; }
        }

        public void AddQueued(IEnumerable<string> lines)
        {
            lock (_typed)
            {
                foreach (var line in lines) _queued.AddLast(line);
            }
        }

        public bool TryPeek(out string line)
        {
            lock (_typed)
            {
                line = _queued.Count > 0 ? _queued.First.Value : _typed.Count > 0 ? _typed.Peek() : null;
                return line != null;
            }
        }

        /// <summary>Takes the next line; <paramref name="echo"/> tells whether the user has not seen it yet
        /// (queued text, or typed text that does not come from a terminal).</summary>
        public bool TryTake(out string line, out bool echo)
        {
            lock (_typed)
            {
                echo = true;
                if (_queued.Count > 0)
                {
                    line = _queued.First.Value;
                    _queued.RemoveFirst();
                    return true;
                }
                echo = Echo;
                if (_typed.Count > 0)
                {
                    line = _typed.Dequeue();
                    return true;
                }
                line = null;
                return false;
            }
        }
    }
}
