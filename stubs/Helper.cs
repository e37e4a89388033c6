/*
 * Stand-in for the Windows helper belderia-engine.exe, which changes display modes, keeps the
 * resolution watcher and writes firewall rules. Here none of that can be had, so this console
 * program does the same work on one plain text state file beside itself (state.txt, "key<TAB>value"
 * lines): the display's modes, current mode and refresh rate, the watcher, the blocked pools, the
 * profiles, the last operation and the game client's process name. Every command reads and writes
 * that file while it holds state.lock, so two calls at once never lose each other's writes. Exit 0
 * is success; a failure writes one message to stderr and exits 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

static class Helper
{
    // The watcher version this helper installs; a stored lower one makes status say "upgrade".
    const int Version = 3;
    static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
    static readonly string StatePath = Path.Combine(Folder, "state.txt"), LockPath = Path.Combine(Folder, "state.lock");

    static int Main(string[] args)
    {
        try { Run(args); return 0; }
        catch (Exception error) { Console.Error.WriteLine(error.Message); return 1; }
    }

    static void Run(string[] args)
    {
        string command = args.Length == 0 ? "" : args[0];
        switch (command)
        {
            case "status":
                Expect(args, 1);
                Locked(state => { string[] watcher = Watcher(state);
                    Console.WriteLine(watcher == null ? "off -" : (Outdated(watcher) ? "upgrade " : "ready ") + watcher[0]); });
                break;
            case "display":
                Expect(args, 3); string mode = Size(args[1], args[2]);
                Locked(state => Console.WriteLine((HasMode(state, mode) ? "1 " : "0 ") + state["hz"][0]));
                break;
            case "upgrade":
                Expect(args, 1);
                Locked(state => { string[] watcher = Watcher(state);
                    if (watcher == null) throw new InvalidOperationException("Наблюдатель не установлен.");
                    Set(state, "watcher", watcher[0] + " " + Version);
                    Record(state, "Обновление наблюдателя", watcher[0], "Готово"); });
                break;
            case "install":
                Expect(args, 3); string size = Size(args[1], args[2]);
                Locked(state => { Set(state, "watcher", size + " " + Version);
                    Record(state, "Установка наблюдателя", size, "Готово"); });
                break;
            case "uninstall":
                Expect(args, 1);
                Locked(state => { Set(state, "watcher", null); Record(state, "Удаление наблюдателя", "—", "Готово"); });
                break;
            case "preview":
                Preview(args);
                break;
            case "end-preview":
                Expect(args, 2);
                Locked(state => { if (Get(state, "preview").Split(' ')[0] != args[1])
                        throw new InvalidOperationException("Проверка с таким номером не идёт.");
                    Set(state, "end", args[1]); });
                break;
            case "diagnostics":
                Expect(args, 1);
                Locked(Diagnostics);
                break;
            case "rules":
                Expect(args, 1);
                Locked(state => { foreach (string rule in state["blocked"]) Console.WriteLine(rule.Split('\t')[0]); });
                break;
            case "block":
                Block(args);
                break;
            case "profiles":
                Expect(args, 1);
                Locked(state => { foreach (string profile in state["profile"]) Console.WriteLine(profile); });
                break;
            case "save-profile":
                if (args.Length < 2 || args[1].Trim().Length == 0 || args.Skip(1).Any(value => value.Any(char.IsControl)))
                    throw new ArgumentException("Укажите название профиля без управляющих символов.");
                Locked(state => { state["profile"].RemoveAll(profile => profile.Split('\t')[0] == args[1]);
                    state["profile"].Add(string.Join("\t", args.Skip(1))); });
                break;
            default:
                throw new ArgumentException("Неизвестная команда: " + command);
        }
    }

    // Switches to the mode, says STARTED, waits 15 s or until end-preview with this token, and
    // restores the mode it found.
    static void Preview(string[] args)
    {
        Expect(args, 4); string mode = Size(args[1], args[2]), token = args[3], previous = null;
        Locked(state => {
            if (Get(state, "preview") != "") throw new InvalidOperationException("Уже идёт проверка другого режима.");
            if (!HasMode(state, mode))
                throw new InvalidOperationException("Видеорежим " + mode.Replace("x", " × ") + " не поддерживается дисплеем.");
            previous = state["current"][0];
            Set(state, "preview", token + " " + previous);
            Set(state, "current", mode);
            Record(state, "Проверка режима", mode, "Режим включён на 15 с");
        });
        Console.WriteLine("STARTED");
        Console.Out.Flush();
        var clock = Stopwatch.StartNew();
        bool ended = false;
        while (!ended && clock.Elapsed.TotalSeconds < 15)
        {
            Thread.Sleep(100);
            Locked(state => ended = Get(state, "end") == token);
        }
        Locked(state => {
            Set(state, "current", previous);
            Set(state, "preview", null);
            Set(state, "end", null);
            Record(state, "Проверка режима", mode, ended ? "Возвращён досрочно" : "Возвращён через 15 с");
        });
    }

    static void Block(string[] args)
    {
        if (args.Length % 2 == 0) throw new ArgumentException("Для каждой группы нужен список адресов.");
        var rules = new List<string>();
        for (int i = 1; i < args.Length; i += 2)
        {
            IPAddress address;
            if (args[i].Trim().Length == 0 || args[i].Contains('\t'))
                throw new ArgumentException("Неверное название группы.");
            if (args[i + 1].Split(',').Any(value => !IPAddress.TryParse(value, out address)))
                throw new ArgumentException("Неверный список адресов группы " + args[i] + ".");
            rules.Add(args[i] + "\t" + args[i + 1]);
        }
        Locked(state => state["blocked"] = rules);
    }

    static void Diagnostics(Dictionary<string, List<string>> state)
    {
        string[] watcher = Watcher(state);
        Console.WriteLine("clients\t" + Process.GetProcessesByName(state["client"][0]).Length);
        Console.WriteLine("watcher\t" + (watcher == null ? "не установлен" : "версия " + watcher[1] + (Outdated(watcher) ? ", устарел" : "")));
        Console.WriteLine("current\t" + state["current"][0].Replace("x", " × ") + ", " + state["hz"][0] + " Гц");
        Console.WriteLine("configured\t" + (watcher == null ? "—" : watcher[0].Replace("x", " × ")));
        foreach (string key in new[] { "action", "timestamp", "requested", "result" })
            if (Get(state, key) != "") Console.WriteLine(key + "\t" + Get(state, key));
    }

    static void Record(Dictionary<string, List<string>> state, string action, string requested, string result)
    {
        Set(state, "action", action);
        Set(state, "timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
        Set(state, "requested", requested.Replace("x", " × "));
        Set(state, "result", result);
    }

    static void Expect(string[] args, int count)
    {
        if (args.Length != count) throw new ArgumentException("Неверное число аргументов команды " + args[0] + ".");
    }

    static string Size(string width, string height)
    {
        int w, h;
        if (!int.TryParse(width, out w) || !int.TryParse(height, out h) || w <= 0 || h <= 0)
            throw new ArgumentException("Неверный размер: " + width + " × " + height + ".");
        return w + "x" + h;
    }

    // The installed watcher as { "WxH", version }, or null.
    static string[] Watcher(Dictionary<string, List<string>> state)
    {
        string value = Get(state, "watcher");
        return value == "" ? null : value.Split(' ');
    }

    static bool Outdated(string[] watcher) { return int.Parse(watcher[1]) < Version; }

    static bool HasMode(Dictionary<string, List<string>> state, string mode) { return state["modes"][0].Split(' ').Contains(mode); }

    // Stores one value under key, or none when value is null.
    static void Set(Dictionary<string, List<string>> state, string key, string value)
    {
        state[key] = value == null ? new List<string>() : new List<string> { value };
    }

    static string Get(Dictionary<string, List<string>> state, string key)
    {
        List<string> values;
        return state.TryGetValue(key, out values) && values.Count > 0 ? values[0] : "";
    }

    // Runs one step on the state under the lock file, which is created exclusively; a lock left by
    // a killed call is taken over after 30 s.
    static void Locked(Action<Dictionary<string, List<string>>> step)
    {
        FileStream handle = null;
        while (handle == null)
        {
            try { handle = new FileStream(LockPath, FileMode.CreateNew, FileAccess.Write, FileShare.None); }
            catch (IOException)
            {
                if (File.Exists(LockPath) && DateTime.UtcNow - File.GetLastWriteTimeUtc(LockPath) > TimeSpan.FromSeconds(30))
                    File.Delete(LockPath);
                Thread.Sleep(10);
            }
        }
        try
        {
            var state = new Dictionary<string, List<string>> {
                { "modes", new List<string> { "800x600 1024x768 1280x720 1280x1024 1366x768 1600x900 1920x1080 2560x1440" } },
                { "current", new List<string> { "1920x1080" } }, { "hz", new List<string> { "60" } },
                { "client", new List<string> { "stalzone" } }, { "blocked", new List<string>() }, { "profile", new List<string>() }
            };
            if (File.Exists(StatePath))
            {
                var loaded = new HashSet<string>();
                foreach (string line in File.ReadAllLines(StatePath))
                {
                    int tab = line.IndexOf('\t');
                    if (tab <= 0) continue;
                    string key = line.Substring(0, tab);
                    if (loaded.Add(key)) state[key] = new List<string>();
                    state[key].Add(line.Substring(tab + 1));
                }
            }
            Func<string> text = () => string.Join("\n", state.SelectMany(pair => pair.Value.Select(value => pair.Key + "\t" + value)));
            string before = text();
            step(state);
            // Only a step that changed the state writes it, so a read never puts back a file that
            // was replaced meanwhile.
            string after = text();
            if (after != before) File.WriteAllText(StatePath, after + "\n");
        }
        finally { handle.Dispose(); File.Delete(LockPath); }
    }
}
