// The host example: loads the plug-in, runs its IExtensionApplication, and keeps a WinForms message loop on
// this (the UI) thread, on which every command runs. A heartbeat posts OnTick to that loop every 10 ms, so it
// also runs inside the modal loops of dialogs; it takes the next line when no command is running.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.StandIn;

namespace AcadHost
{
    partial class Host
    {
        readonly string _pluginPath;
        readonly string _drawingPath;
        readonly Input _input = new Input();
        readonly Dictionary<string, MethodInfo> _commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<Type, object> _commandObjects = new Dictionary<Type, object>();
        readonly Thread _uiThread = Thread.CurrentThread;
        IExtensionApplication _application;
        Form _mainWindow;
        int _tickPosted;
        int _postedAt;
        volatile bool _exited;
        bool _started;
        bool _running;
        bool _quit;

        public Host(string pluginPath, string drawingPath)
        {
            _pluginPath = pluginPath;
            _drawingPath = drawingPath;
        }

        TextWriter Output
        {
            get { return HostServices.Output; }
        }

        public int Run()
        {
            // AutoCAD opens a drawing before it loads plug-ins: the given file, a new drawing under that
            // name when the file does not exist yet, else an unnamed one (saved as Drawing1.dwg here).
            if (_drawingPath != null && File.Exists(_drawingPath))
            {
                HostServices.OpenDocument(_drawingPath);
            }
            else
            {
                HostServices.NewDocument(_drawingPath ?? Path.GetFullPath("Drawing1.dwg"));
            }
            Output.WriteLine("Drawing: " + AcadApp.DocumentManager.MdiActiveDocument.Name);
            _mainWindow = new Form { Text = "AcadHost" };
            HostServices.MainWindowHandle = _mainWindow.Handle;
            HostServices.ReadLine = ReadPromptLine;
            _input.Start();
            var heartbeat = new Thread(() =>
            {
                while (!_exited)
                {
                    Thread.Sleep(10);
                    // posted again when the last one was not run within a second, so that a lost post
                    // cannot stop the command line
                    if (Interlocked.Exchange(ref _tickPosted, 1) == 0 || Environment.TickCount - _postedAt > 1000)
                    {
                        _postedAt = Environment.TickCount;
                        try
                        {
                            _mainWindow.BeginInvoke(new Action(OnTick));
                        }
                        catch (InvalidOperationException)
                        {
                            // the loop has ended
                            return;
                        }
                    }
                }
            });
            heartbeat.IsBackground = true;
            heartbeat.Start();
            System.Windows.Forms.Application.Run();
            return 0;
        }

        /// <summary>Loads the plug-in assembly, registers its commands and runs its IExtensionApplication.Initialize.</summary>
        void Start()
        {
            Output.WriteLine("Loading " + _pluginPath);
            var assembly = Assembly.LoadFrom(_pluginPath);
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract))
            {
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    object[] attributes;
                    try
                    {
                        attributes = method.GetCustomAttributes(typeof(CommandMethodAttribute), true);
                    }
                    catch (FileNotFoundException)
                    {
                        // a method typed with what Mono lacks (WPF) is no command
                        continue;
                    }
                    foreach (CommandMethodAttribute command in attributes)
                    {
                        _commands[command.GlobalName] = method;
                    }
                }
            }
            var entry = ExtensionApplicationType(assembly, types);
            if (entry != null)
            {
                _application = (IExtensionApplication)Activator.CreateInstance(entry);
                _application.Initialize();
            }
            try
            {
                HostServices.CreateRibbon();
            }
            catch (System.Exception e)
            {
                Output.WriteLine("\nThe ribbon could not be filled: " + Unwrap(e).Message);
            }
            Output.WriteLine("\n{0} commands: {1}", Path.GetFileName(_pluginPath), string.Join(", ", _commands.Keys.OrderBy(k => k)));
        }

        /// <summary>Closes a window as its close box would: a dialog ends with Cancel (closing it outright would
        /// leave Mono's modal loop running when the dialog was hidden and shown again).</summary>
        static void CloseForm(Form form)
        {
            if (form.Modal)
            {
                form.DialogResult = DialogResult.Cancel;
            }
            else
            {
                form.Close();
            }
        }

        /// <summary>The class [assembly: ExtensionApplication] names. When Mono cannot read the assembly's attributes
        /// (one of them is WPF's), the one class that implements IExtensionApplication.</summary>
        static Type ExtensionApplicationType(Assembly assembly, Type[] types)
        {
            try
            {
                var entry = (ExtensionApplicationAttribute)Attribute.GetCustomAttribute(assembly, typeof(ExtensionApplicationAttribute));
                return entry == null ? null : entry.Type;
            }
            catch (FileNotFoundException)
            {
                return types.SingleOrDefault(t => t.IsClass && !t.IsAbstract && typeof(IExtensionApplication).IsAssignableFrom(t));
            }
        }

        void OnTick()
        {
            Interlocked.Exchange(ref _tickPosted, 0);
            if (_input.Prompting > 0 || _exited)
            {
                return;
            }
            if (!_started)
            {
                _started = true;
                RunGuarded("start", Start);
                return;
            }
            if (!_running)
            {
                _input.AddQueued(HostServices.TakeQueuedInput());
            }
            string line;
            if (_quit || !_input.TryPeek(out line))
            {
                if (_quit || _input.Ended)
                {
                    if (_running)
                    {
                        // no more input: the open dialogs are closed, the top one first, so that the command can end
                        var top = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != _mainWindow);
                        if (top != null)
                        {
                            CloseForm(top);
                            _stuckSince = DateTime.MaxValue;
                        }
                        else if (_stuckSince == DateTime.MaxValue)
                        {
                            _stuckSince = DateTime.UtcNow;
                        }
                        else if (DateTime.UtcNow - _stuckSince > TimeSpan.FromSeconds(3))
                        {
                            // a dialog's modal loop that Mono does not end when the dialog closes
                            Output.WriteLine("\n(end of input: the command did not end)");
                            Exit();
                            Environment.Exit(0);
                        }
                    }
                    else
                    {
                        Exit();
                    }
                }
                return;
            }
            bool echo;
            if (line.TrimStart().StartsWith("@"))
            {
                _input.TryTake(out line, out echo);
                if (echo) Output.WriteLine("\n" + line);
                RunGuarded(line, () => RunWindowAction(line.TrimStart().Substring(1)));
                return;
            }
            if (_running)
            {
                HintWhenBlocked(line);
                return;
            }
            _input.TryTake(out line, out echo);
            RunGuarded(line, () => RunCommandLine(line.Trim()));
        }

        DateTime _stuckSince = DateTime.MaxValue;
        string _blockedLine;
        DateTime _blockedSince;

        /// <summary>A command line waits while a command runs; when a dialog of that command stays open, the user
        /// is told (once) that the dialog wants an answer first.</summary>
        void HintWhenBlocked(string line)
        {
            if (!ReferenceEquals(line, _blockedLine))
            {
                _blockedLine = line;
                _blockedSince = DateTime.UtcNow;
            }
            else if (_blockedSince != DateTime.MaxValue && DateTime.UtcNow - _blockedSince > TimeSpan.FromSeconds(2)
                && System.Windows.Forms.Application.OpenForms.Cast<Form>().Any(f => f.Visible && f != _mainWindow))
            {
                _blockedSince = DateTime.MaxValue;
                Output.Write("\n(\"{0}\" waits: a dialog is open; answer it with @forms, @click, @close)", line);
            }
        }

        void RunGuarded(string what, Action action)
        {
            bool wasRunning = _running;
            _running = true;
            try
            {
                action();
            }
            catch (System.Exception e)
            {
                Output.WriteLine("\nError in {0}: {1}", what, Unwrap(e));
            }
            finally
            {
                _running = wasRunning;
            }
        }

        static System.Exception Unwrap(System.Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            return e;
        }

        void Exit()
        {
            _exited = true;
            if (_application != null)
            {
                RunGuarded("terminate", _application.Terminate);
            }
            Output.WriteLine();
            System.Windows.Forms.Application.ExitThread();
        }

        /// <summary>The answer to a prompt of the running command: the next line (queued text first). A line
        /// starting with '@' acts on the open windows instead and the prompt waits on. Null at the end of input.</summary>
        string ReadPromptLine()
        {
            bool onUiThread = Thread.CurrentThread == _uiThread;
            _input.Prompting++;
            try
            {
                while (true)
                {
                    string line;
                    bool echo;
                    if (_input.TryTake(out line, out echo))
                    {
                        if (line.TrimStart().StartsWith("@") && onUiThread)
                        {
                            if (echo) Output.WriteLine("\n" + line);
                            RunGuarded(line, () => RunWindowAction(line.TrimStart().Substring(1)));
                            continue;
                        }
                        if (echo) Output.Write(line);
                        return line;
                    }
                    if (_input.Ended || _quit)
                    {
                        return null;
                    }
                    if (onUiThread)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                    Thread.Sleep(10);
                }
            }
            finally
            {
                _input.Prompting--;
            }
        }

        /// <summary>Runs one command: the plug-in's command of that name, else one of the host's own.</summary>
        void RunCommandLine(string name)
        {
            if (name.Length == 0)
            {
                return;
            }
            Output.Write("\nCommand: " + name);
            MethodInfo method;
            if (_commands.TryGetValue(name, out method))
            {
                object target;
                if (!_commandObjects.TryGetValue(method.DeclaringType, out target))
                {
                    target = Activator.CreateInstance(method.DeclaringType);
                    _commandObjects.Add(method.DeclaringType, target);
                }
                method.Invoke(target, null);
            }
            else if (!RunHostCommand(name.ToUpperInvariant()))
            {
                Output.Write("\nUnknown command \"{0}\".  Type HELP for the commands.", name);
            }
            Output.WriteLine();
        }
    }
}
