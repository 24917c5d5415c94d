// Does the engine's part: builds the scene, runs the frames in real time and takes typed commands in
// place of the mouse and keyboard, one a line (see the README). The first argument is the server's
// address, ws://127.0.0.1:3773 if none is given.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double lastFrame;

    public static void Main(string[] args)
    {
        string url = args.Length > 0 ? args[0] : "ws://127.0.0.1:3773";
        Engine.LoadScene(() => Scene.Build(url));
        // Two frames first: the handler's Start makes the character selection, which starts the
        // frame after, so both are ready for the first command.
        Frame();
        Frame();
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!lines.IsCompleted)
        {
            if (lines.TryTake(out string line, 16) && !Command(line))
            {
                break;
            }
            Frame();
        }
        Engine.Quit();
    }

    static void Frame()
    {
        double now = clock.Elapsed.TotalSeconds;
        Engine.Frame((float)(now - lastFrame));
        lastFrame = now;
    }

    /// <summary>
    /// Carries out one typed command; false for quit.
    /// </summary>
    public static bool Command(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "type":
                Engine.FocusedField.text += rest;
                break;
            case "click":
                Button button = Engine.ActiveObjects().Select(o => o.GetComponent<Button>())
                    .FirstOrDefault(b => b != null && (b.gameObject.name == rest || Label(b.gameObject) == rest));
                if (button == null)
                {
                    Console.WriteLine("No button " + rest);
                }
                else
                {
                    button.onClick.Invoke();
                }
                break;
            case "key":
                Input.Press(Enum.Parse<KeyCode>(rest));
                break;
            case "mouse":
                float[] xy = rest.Split(' ').Select(float.Parse).ToArray();
                Input.mousePosition = new Vector3(xy[0], xy[1], 0);
                break;
            case "wait":
                double end = clock.Elapsed.TotalSeconds + double.Parse(rest);
                while (clock.Elapsed.TotalSeconds < end)
                {
                    Thread.Sleep(16);
                    Frame();
                }
                break;
            case "show":
                Show();
                break;
            case "quit":
                return false;
        }
        return true;
    }

    static string Label(GameObject obj) =>
        obj.GetComponentInChildren<TextMeshProUGUI>()?.text ?? obj.GetComponentInChildren<Text>()?.text;

    static void Show()
    {
        foreach (GameObject obj in Engine.ActiveObjects())
        {
            string text = obj.GetComponent<Text>()?.text ?? obj.GetComponent<TextMeshProUGUI>()?.text ?? obj.GetComponent<TMP_InputField>()?.text;
            string sprite = obj.GetComponent<Image>()?.sprite?.name;
            Vector3 p = obj.transform.position;
            string shown = text != null ? $"\"{text}\"" : sprite != null ? $"[{sprite}]" : $"at ({p.x:0.###}, {p.y:0.###}, {p.z:0.###})";
            bool playing = obj.GetComponent<AudioSource>()?.isPlaying == true;
            Console.WriteLine($"{obj.name} {shown}{(playing ? " (playing)" : "")}");
        }
    }
}
