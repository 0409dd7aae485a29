/*
 * Runs a timed maze challenge. When the player enters this area, a run starts: child nodes are
 * shown and a 300-second timer begins. Entering again, or the timer running out, ends the run:
 * children are hidden and the player is moved to a fixed spot with zero velocity. CollectPart
 * counts collected parts, and the second one wins the run, clearing started and unhooking the
 * timeout. The static started and won flags are shared across scripts; MazeKey reads started
 * before accepting a pickup.
 */
using Godot;

[ScriptPath("res://Scripts/SceneScripts/Tower/MazeStarter.cs")]
public partial class MazeStarter : Area3D {
    private byte partcount;
    public static bool started;
    public SceneTreeTimer timer;
    public static bool won;
    [Export] private Label MazeTime;
    public override void _Ready() {
        started = false;
    }
    private void _on_body_entered(Node3D body){
        if(!started && body is player){
            Start();
        }
        else if(started && body is player){
            End();
        }
    }
    private void Start(){
        started = true;
        partcount = 0;
        // Every child must be a Node3D, because the foreach casts each one.
        foreach(Node3D c in GetChildren()){
            c.Visible = true;
        }
        // The second argument lets the timer keep counting while the tree is paused.
        timer = GetTree().CreateTimer(300, true, false, false);
        timer.Timeout += End;
    }
    public override void _PhysicsProcess(double delta){
        if(started){
            // TimeLeft is truncated, so 12.9 seconds left shows as 12.
            MazeTime.Text = "Time Left:\n" + ((int)timer.TimeLeft).ToString();
        }
    }
    private void End(){
        timer.Timeout -= End;
        MazeTime.Text = "";
        GameUI.showImg("uid://c4tfuy8h4nlwq", 10000);
        started = false;
        foreach(Node3D c in GetChildren()){
            c.Visible = false;
        }
        player player = GetTree().GetFirstNodeInGroup("Player") as player;
        player.Position = new Vector3(-154, 26.34f, 4.58f);
        player.rotateCamera(new Vector3(0, 90, 0));
        player.SetVelocity(Vector3.Zero);
    }
    public void CollectPart(){
        partcount++;
        GameManager.PrintDebug("Maze keys: " + partcount.ToString(), GameManager.OutputType.Standard);
        // The win runs only when the count reaches exactly 2; a third call skips it, because
        // partcount keeps rising.
        if(partcount == 2){
            if(EmotionManager.domEmotion == EmotionManager.Emotion.Love){
                GameUI.showImg("uid://b1dhmfbq48s51",20000);
            }
            else{
                GameUI.showImg("uid://cvyu66qr7pssg",10000);
            }
            won = true;
            started = false;
            // Without this, the running timer would still call End after a win and move the
            // player.
            timer.Timeout -= End;
            GetNode<AudioManager>("/root/AudioManager").Play((int)AudioManager.Sound.Maze);
            GameUI.showImg("uid://dyygecjtlw3b0", 5000);
            GetNode<Key>("/root/Tower/Shards/Key").Visible = true;
            MazeTime.Text = "";
        }
    }
}
