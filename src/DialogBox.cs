using Godot;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Timer = Godot.Timer;

public partial class DialogBox : ColorRect
{
    /// <summary>
    /// Starts at -1 so the first nextLine call lands on line 0. Lookup keys are the current key
    /// followed by this number, so line 3 of "intro" is "intro3". Being an sbyte, it caps a key at
    /// 127 lines.
    /// </summary>
    [Export] private sbyte lineNum = -1; //# valid dialog "keys" are preceded by their line number
    public byte gptdialog = 0; //usage not implemented
    private const string StringsPath = "res://GameData/Dialogue/Strings.json";

    public void nextLine() //call this every time user makes a line progress request
    {
        // While a choice or a WAIT pause is active, advancing is ignored. Anything that needs to
        // move on must clear choice_presented first.
        if (choice_presented)
        {
            return;
        }
        finished = false;
        lineNum++; //Increment the current line number. ('NextLine')
        if (RichText.Text.Length < 0)
        {
            //If there's text in the box (make a trigger that determines this as per design)
            var texpostween = GetTree().CreateTween();
            texpostween.TweenProperty(RichText, "position",
                new Vector2(RichText.Position.X, RichText.Position.Y - 250), 0.5).SetTrans(Tween.TransitionType.Linear);
            //Lift the text (this will be changed to animation based, currently just moves the text up)
            texpostween.Finished += () =>
            {
                Update();
            };
        }
        else
        {
            Update();
        }
    }

    public void Die() //Calling die() will exit the 
        //box permanently and will not allow progress until the box has been readded.
    {
        // Done fires at the start of the shrink, before the node is freed when the tween ends.
        EmitSignal(SignalName.Done);
        var killTween = GetTree().CreateTween();
        killTween.TweenProperty(this, "scale",
            new Vector2(0, 0), 0.5).SetTrans(Tween.TransitionType.Sine);
        killTween.Finished += cleanUp;
    }

    private async void Update() //Strings must be written in the format (dialogkey# ie. key0) defined by Writer scene
    {
        //in Strings.json. If the key does not exist, dialog will clean up and quit. Otherwise it will start sending (async) dialog
        //per character based on that index in the dict.
        if (!GetData().ContainsKey(key + lineNum))
        {
            Die();
            return;
        }
        //character-printing.
        string contx = DialogManager.Format(GetData()[key + lineNum]); //perform formatting here (to remove markup)
        //this is where all commands will be implemented.

        if (contx.Contains("SWAPKEY"))
        {
            var param = contx.Split('%');
            EmitSignal(SignalName.SwapKey, param[1]);
            RichText.Text = "";
            // Command lines show no text of their own. They move straight on to the next line, or
            // close the box if none exists.
            if (GetData().ContainsKey(key + (lineNum + 1))) { nextLine(); }
            else { Die(); }
        }
        else if (contx.Contains("DIALOGTRIGGER"))
        {
            switch (contx)
            {
                case "DIALOGTRIGGER2":
                    EmitSignal(SignalName.DialogTrigger2);
                    break;
                case "DIALOGTRIGGER3":
                    EmitSignal(SignalName.DialogTrigger3);
                    break;
                default:
                    EmitSignal(SignalName.DialogTrigger);
                    break;
            }
            RichText.Text = "";
            if (GetData().ContainsKey(key + (lineNum + 1))) { nextLine(); }
            else { Die(); }
        }
        else if (contx.Contains("SETNAME"))
        {
            RichText.Text = "";
            // Drops the first eight characters, the command word and its separator, so
            // "SETNAME%Ann" shows "Ann".
            NameLabel.Text = "[b]" + contx.Substring(8) + "[/b]";
            if (GetData().ContainsKey(key + (lineNum + 1))) { nextLine(); }
            else { Die(); }
        }
        else if (contx.Contains("SOUND%"))
        {
            var param = contx.Split('%');
            RichText.Text = "";
            // StopAll is matched before the enum parse. A name that parses as neither plays
            // nothing, and the script still advances.
            if (param[1] == "StopAll") { Audio.StopAll(); }
            else if (Enum.TryParse(param[1], out AudioManager.Ids enm))
                {   //format is sound%name%pitch%loudness 
                float pitch = float.Parse(param[2]);
                float amp = float.Parse(param[3]);
                // amp is linear and converted to decibels here, so 0.5 gives about -6 dB.
                Audio.Play((ushort)enm, pitch, 0, Mathf.LinearToDb(amp));
                }
            if (GetData().ContainsKey(key + (lineNum + 1))) { nextLine(); }
            else { Die(); }
        }
        else if (contx.Contains("WAIT%")) //protocol: wait a certain amount of time.
        {
            var param = contx.Split('%');
            RichText.Text = "";
            var delay = float.Parse(param[1]);
            // Setting this blocks nextLine, and makes _Process ignore the advance key until the
            // timer ends.
            choice_presented = true; //hijack this for halting printing
            await ToSignal(GetTree().CreateTimer(delay), SceneTreeTimer.SignalName.Timeout);
            choice_presented = false;
            if (GetData().ContainsKey(key + (lineNum + 1))) { nextLine(); }
            else { Die(); }
        }
        else if (contx.Contains("IF%"))
        {
            bool condition = false;
            var param = contx.Split('%');
            RichText.Text = "";
            if (Enum.TryParse(param[1], out Flags.Saves result))
            {
                if (Flags.array[(ushort)result] == true)
                {
                    condition = true;
                    // A true flag jumps to line 0 of the key in the third segment. A false or
                    // unknown flag falls through to the next line.
                    ChangeKey(param[2]);
                }
            }
            else { GameManager.PrintDebug("Invalid save index: " + param[1], GameManager.OutputType.Error); }
            if (!condition)
            {
                if (!GetData().ContainsKey(key + (lineNum + 1))) { Die(); }
                else { nextLine(); }
            }
        }
        else if (contx.Contains("EMO%"))
        {
            bool condition = false;
            string[] param = contx.Split('%');
            RichText.Text = "";
            EmotionManager.Emotion emo;
            if (Enum.TryParse(param[1], out emo)) //is it a valid identifier
            {
                if (EmotionManager.domEmotion == emo) //only if the particular emotion matches do we jump.
                {
                    condition = true; ChangeKey(param[2]);
                }
                else { GameManager.PrintDebug("Invalid emotion: " + param[1], GameManager.OutputType.Error); }
            }
            if (!condition)
            {
                if (!GetData().ContainsKey(key + (lineNum + 1))) { Die(); }
                else { nextLine(); }
            }
        }
        else if (contx.Contains("SETFLAGTRUE"))
        {
            var param = contx.Split('%');
            if (Enum.TryParse(param[1], out Flags.Saves result))
            {
                GameManager.PrintDebug("Dialog setting flag " + result.ToString() + " true.",
                    GameManager.OutputType.Standard);
                Flags.SetFlagTrue(result);
            }
            RichText.Text = "";
            if (!GetData().ContainsKey(key + (lineNum + 1))) { Die(); }
            else { nextLine(); }
        }
        else if (contx.Contains("SETFLAGFALSE"))
        {
            var param = contx.Split('%');
            if (Enum.TryParse(param[1], out Flags.Saves result))
            {
                GameManager.PrintDebug("Dialog setting flag " + result.ToString() + " false.",
                    GameManager.OutputType.Standard);
                Flags.SetFlagFalse(result);
            }
            RichText.Text = "";
            if (!GetData().ContainsKey(key + (lineNum + 1))) { Die(); }
            else { nextLine(); }
        }
        else if (contx.Contains("CHOICE%"))
        {
            RichText.VisibleCharacters = RichText.Text.Length;
            var container = GetNode<VBoxContainer>("Choices/VBoxContainer");
            
            choice_presented = true;
            var vars = contx.Split('%');
            GetNode<ColorRect>("Choices").Visible = true;


            // The segments after the command word must come in text and route pairs, for example
            // CHOICE%Yes%keyA%No%keyB. The extra i++ consumes the route, so an odd count reads
            // past the array.
            for (int i = 1; i < vars.Length; i++)
            {
                var button_text = vars[i];
                i++;
                var route = vars[i];
                var btn = new Godot.Button();
                btn.Text = button_text;
                // Each button jumps to line 0 of its route key. ChangeKey also hides the panel and
                // frees these buttons.
                btn.Pressed += () => ChangeKey(route);
                container.AddChild(btn);
                // Only the first button added takes focus, so keyboard selection starts at the
                // top. The old choices are still children until freed at the end of the frame.
                if (i == 2) { btn.GrabFocus(); }
            }
        }
        else
        {
            RichText.Text = contx; //if the line does not contain a command, just immediately plug it in before the scroll up anim plays
        }
        // A command line has already moved on to the next line, or closed the box: nothing to type here.
        if (RichText.Text != contx && !choice_presented) { return; }

        // Plain text lines start 250 units below their resting spot, fully hidden, then slide up
        // over 0.5 s. While a choice is shown, the text keeps its place and stays fully revealed.
        if (!choice_presented) //No choices presented, prep the dialog box for more text
        {
            RichText.Position = new Vector2(RichText.Position.X, inittexpos.Y + 250);
            RichText.VisibleCharacters = 0;
        }
        
        var texpostween = GetTree().CreateTween();
        texpostween.TweenProperty(RichText, "position",
            new Vector2(RichText.Position.X, inittexpos.Y), 0.5).SetTrans(Tween.TransitionType.Linear);
        // Reveals one character every 0.01 s with a tick sound, so a 200-character line takes
        // about 2 s. _Process can jump VisibleCharacters to the end, which ends this loop early.
        while (RichText.VisibleCharacters < RichText.Text.Length)
        {
            RichText.VisibleCharacters += 1;
            await ToSignal(GetTree().CreateTimer(0.01f), Timer.SignalName.Timeout);
            Audio.Play((ushort)AudioManager.Ids.dialogue_dr, 1, 0, 1);
        }

        // Only once the line is fully typed does the advance key move on, rather than just
        // completing the line.
        finished = true;
    }

    private void ChangeKey(string newkey)
    {
        key = newkey;
        lineNum = -1;
        choice_presented = false;
        GameManager.PrintDebug("Dialog box changing to key " + newkey, GameManager.OutputType.Standard);
        GetNode<ColorRect>("Choices").Visible = false;
        var children = GetNode<VBoxContainer>("Choices/VBoxContainer").GetChildren();
        foreach (var child in children)
        {
            child.QueueFree();
        }
        // choice_presented has to be cleared and lineNum reset to -1 before this call. Otherwise
        // nextLine returns early, or skips past line 0 of the new key. It comes after the old
        // choices are gone, so a new key that starts with a choice keeps its own panel and buttons.
        nextLine(); //Using nextLine to increment the index to start at the requested line.
    }

    private void cleanUp()
    {
        // Returns control before freeing, since _Process stops forcing it off once the node is
        // gone.
        GameManager.hascontrol = true;
        QueueFree();
    }
    
    public override void _Ready()
    {
        Audio = GetNode<AudioManager>("/root/AudioManager");
        GameManager.hascontrol = false;
        var player = GetTree().GetFirstNodeInGroup("Player") as player;
        player?.SetVelocity(Vector3.Zero);
        // Centres the pivot so the scale tweens grow and shrink the box from its middle.
        PivotOffset = Size / 2;
        Scale = new Vector2I(0, 0);
        var tween = GetTree().CreateTween();
        tween.TweenProperty(this, "scale",
            new Vector2(1, 1), 0.5).SetTrans(Tween.TransitionType.Sine);
        RichText = GetNode<RichTextLabel>("Text");
        NameLabel = GetNode<RichTextLabel>("Name");
        // Resting text position. Every line slides back to this point.
        inittexpos = RichText.Position;
        // The first line only starts once the box has fully scaled in.
        tween.Finished += nextLine; //start the first line on completion of initial appear-tween
    }

    public override void _Process(double delta)
    {
        // Reasserted every frame so player control stays off for the whole life of the box. Only
        // cleanUp turns it back on.
        GameManager.hascontrol = false;
        if (Input.IsActionJustPressed("meow"))
        {
            if (finished && !choice_presented)
            {
                nextLine();
            }
            else
            {
                // Pressing during typing, or while a choice is up, reveals the whole line instead
                // of advancing.
                RichText.VisibleCharacters = RichText.Text.Length;
            }
        }
    }

    [Signal]
    public delegate void DialogTriggerEventHandler();
    [Signal]
    public delegate void DialogTrigger2EventHandler();
    [Signal]
    public delegate void DialogTrigger3EventHandler();
    [Signal]
    public delegate void DoneEventHandler();
    [Signal]
    public delegate void SwapKeyEventHandler(string newKey);

    private Dictionary<string, string> _strings;

    /// <summary>
    /// Parsed on first use and then cached for the life of this box.
    /// </summary>
    private Dictionary<string, string> GetData()
    {
        if (_strings != null)
        {
            return _strings;
        }

        using var file = FileAccess.Open(StringsPath, FileAccess.ModeFlags.Read);
        var fileStream = file.GetAsText();
        var container = JsonConvert.DeserializeObject<Dictionary<string, string>>(fileStream);
        _strings = container;
        return container;
    }

    private bool finished; //@ the end, dialog box returns to a "final phase" to prepare for closure. branching away

    public string text;

    private RichTextLabel
        RichText, NameLabel; //this is the path for the first "textbox", which each line of text will be plugged into

    public string key; //the current index 

    private AudioManager Audio;

    private bool
        choice_presented; //what might seem like a stupid way to do it: a boolean that ends the require input when the user must select from a set option instead of tapping.
    //therefore, this bool is disabled when the user taps the dialog box.
    //This being true will also forbid anything that mucks with dialog box text.

    private Vector2 inittexpos;
}
