/*
 * Runs a scene transition behind a full-screen overlay. LoadScene fades a colour rect in, starts a
 * threaded load of the target scene, and fades the rect back out while a progress graphic shows;
 * ChangeScene then polls the load, fills the progress bar, swaps the scene in and hides the
 * overlay. SceneLoad carries the path from LoadScene to ChangeScene, so ChangeScene needs
 * LoadScene to have requested that path first. Player control, through GameManager.hascontrol, is
 * taken away at the start and given back only when the transition ends, and the static loading
 * flag makes overlapping calls do nothing.
 */
using Godot;
using System;

public partial class Load : Control
{
    private GameManager GameManager;

    private string SceneLoad;
    private TextureRect loader;
    private ColorRect fade;
    /// <summary>
    /// Static, so a second Load instance also sees a load in progress. It is cleared at the end of
    /// ChangeScene, or at once by a load without a fade.
    /// </summary>
    public static bool loading = false;
    private TextureProgressBar Progress;

    public override void _Ready()
    {
        loader = GetNode<TextureRect>("CanvasLayer/TextureRect");
        Progress = GetNode<TextureProgressBar>("CanvasLayer/TextureRect/ProgressBar");
        fade = GetNode<ColorRect>("CanvasLayer/Fade");
        if (GameManager.debug)
        {
            GameManager.DebugOut = GetNode<RichTextLabel>("CanvasLayer/DebugOut");
        }
    }
    /// <summary>
    /// A call made while loading is true returns at once without queuing its path. With doFade, the
    /// overlay goes to opaque black over one second, then the threaded request is made while it
    /// fades back to clear, so the load runs during that second tween.
    /// </summary>
    public async void LoadScene(string SceneToLoad,bool doFade=true)
    {
        if (!loading)
        {
            GameManager.hascontrol = false;
            Progress.Value = 0;
            loading = true;
            fade.Visible = true;
            SceneLoad = SceneToLoad;
            var tween = GetTree().CreateTween();
            fade.Visible = true;
            // Stops the outgoing scene's per-frame processing while the transition runs.
            GetTree().CurrentScene.SetProcess(false);
            if (doFade)
            {
                tween.TweenProperty(fade, "modulate", new Color(0,0,0,1), 1.0f).SetTrans(Tween.TransitionType.Sine);
                await ToSignal(tween, Tween.SignalName.Finished);
                tween = GetTree().CreateTween();
                tween.TweenProperty(fade, "modulate", new Color(0, 0, 0, 0), 1.0f).SetTrans(Tween.TransitionType.Sine);
                loader.Visible = true;
                ResourceLoader.LoadThreadedRequest(SceneLoad);
                await ToSignal(tween, Tween.SignalName.Finished);
            }
            else
            {
                // Without a fade the scene is changed directly by path, skipping the threaded load
                // and the progress graphic.
                GetTree().ChangeSceneToFile(SceneToLoad);
                fade.Visible = false;
                // No threaded load was requested for ChangeScene to wait on, so the load ends here.
                loading = false;
                GameManager.hascontrol = true;
                return;
            }
            ChangeScene();
        }
    }
    public async void ChangeScene()
    {
        
        var progress = new Godot.Collections.Array();
        // The loader fills progress with the fraction loaded, from 0 to 1, at index 0.
        var loadstatus = ResourceLoader.LoadThreadedGetStatus(SceneLoad,progress);
        // Status and progress are re-read every 0.02 seconds through a scene tree timer, so the
        // main thread keeps running between checks; a loaded fraction of 0.5 sets the bar value to
        // 0.5.
        while (loadstatus != ResourceLoader.ThreadLoadStatus.Loaded)
        {
            loadstatus = ResourceLoader.LoadThreadedGetStatus(SceneLoad,progress);
            Progress.Value = (float)progress[0];
            Progress.QueueRedraw();
            await ToSignal(GetTree().CreateTimer(0.02f), SceneTreeTimer.SignalName.Timeout);
        }
        Progress.Value = 1;
        GD.Print("LOAD DONE");
        // Sound from the outgoing scene is stopped just before the switch.
        GetNode<AudioManager>("/root/AudioManager").StopAll();
        GetTree().ChangeSceneToPacked((PackedScene)ResourceLoader.LoadThreadedGet(SceneLoad));
        GD.Print("CHANGED SCENE");
        while (GetTree() == null)
        {
            System.Threading.Thread.Sleep(10);
        }
        GD.Print("WAITED");
        var tween = GetTree().CreateTween();
        // After the switch, the overlay's modulate is tweened to opaque black over half a second,
        // and then the overlay is hidden.
        tween.TweenProperty(fade, "modulate", new Color(0, 0, 0, 1), 0.5f).SetTrans(Tween.TransitionType.Sine);
        await ToSignal(tween, Tween.SignalName.Finished);
        // Cleared only after the final tween, so LoadScene calls made before then are ignored.
        loading = false;
        loader.Visible = false;
        fade.Visible = false;
        GameManager.hascontrol = true;
        GD.Print("RESTORED CONTROL");
    }
}
