using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the program afresh: engine state reset, PlayerPrefs in a temporary folder (never the real file),
/// the example's scenes registered, and one scene loaded; the log is captured.
/// </summary>
public abstract class SceneTest : IDisposable
{
    private readonly StringWriter _log = new StringWriter();
    private readonly TextWriter _stdout = Console.Out;
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected SceneTest()
    {
        // Output goes to the capture before the first Restart, so its log lines are kept too.
        Console.SetOut(_log);
        Directory.CreateDirectory(DataPath);
        Restart(null);
    }

    /// <summary>
    /// Starts the program again with the same saved data, as a second run would (the scripts' static dialogue state
    /// included); loads the scene if named.
    /// </summary>
    protected void Restart(string scene)
    {
        Host.Reset();
        Kit.Forget();
        // The engine reset does not clear the static dialogue flag, so it is ended here before the
        // scene loads.
        DialogueSystem.Core.DialogueEventManager.InvokeDialogueEnd(null);
        // This is set before the scenes are registered and loaded, so scripts read and write
        // PlayerPrefs only in the temporary folder.
        Host.PersistentDataPath = DataPath;
        Scenes.Register();
        if (scene != null)
        {
            Host.LoadScene(scene);
        }
    }

    protected string Log => _log.ToString();

    protected static void Run(string commands)
    {
        Host.Run(new StringReader(commands));
    }

    protected static GameObject Find(string name) => Host.Find(name);

    /// <summary>A script's private field, read by name.</summary>
    protected static object Field(object target, string field) => Kit.Field(target, field).GetValue(target);

    protected static CanvasGroup Group(string name) => Find(name).GetComponent<CanvasGroup>();

    protected static string Text(string name) => Find(name).GetComponent<TMPro.TMP_Text>().text;

    public void Dispose()
    {
        // The engine is stopped before output is restored and the folder deleted, so nothing
        // writes into a folder that is gone.
        Host.Reset();
        Console.SetOut(_stdout);
        Directory.Delete(DataPath, true);
    }
}
