/*
 * Runs the in-game heads-up display. _Ready finds the nodes, copies the shared chat labels and
 * mood display into static fields, and subscribes RefreshAbilTex to the player's ability changes.
 * Each physics frame it then updates coins, the health icon and the cooldown meter, and reads
 * pause and chat keys. Static helpers (log, ailog, updateMoodTex, showImg) let other code write to
 * this HUD; they check IsInstanceValid first because the nodes they reach may already be freed.
 * Chat focus and the pause menu both depend on GameManager.hascontrol, and the pause-menu buttons
 * route back through GameManager.Pause and the Load scene loader.
 */
using Godot;
using System;
using System.Threading.Tasks;

public partial class GameUI : Control
{
    private Label CoinsLabel;
    [Export] private NinePatchRect status;
    private Label FPSLabel;
    private GameManager GameManager;
    private LineEdit chatInput;
    private TextureRect HPMeter;
    /// <summary>
    /// True while the chat LineEdit has focus; only then does the send action submit chat text.
    /// </summary>
    private bool focused;

    private Ability Equip;
    private TextureRect CurrAbil;
    private VBoxContainer pausemenu;
    private TextureProgressBar cooldown;
    private Label EmerodCounter;
    protected Node3D playa;
    private player pr;
    /// <summary>
    /// Filled from the scene through Export, not by GetNode in _Ready.
    /// </summary>
    [Export] private NinePatchRect progress;

    /// <summary>
    /// Static, so the AI-chat toggle survives when the HUD is rebuilt; _Ready pushes it back into
    /// the AIToggle button and through _on_ai_toggle_toggled.
    /// </summary>
    private static bool aichat = false;
    private ushort aichatmsg;

    private Control meter;
    /// <summary>
    /// Size of one icon cell in the ability atlas. RefreshAbilTex multiplies it by a column and row
    /// to find a cell's top-left corner.
    /// </summary>
    private readonly Vector2 TEXREGIONVALUE = new Vector2(124, 150);
    private Control mobileui;
    private CanvasLayer canvas;
    private string date;
    private AudioManager Audio;
    private AtlasTexture abiltex;
    private AtlasTexture healthtex;

    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        Audio = GetNode<AudioManager>("/root/AudioManager");
        // The GoHome button is disabled while the saved Trapped flag is set.
        if (Flags.array[(int)Flags.Saves.Trapped]) { GetNode<TextureButton>("PauseMenu/GoHome").Disabled = true; }
        else { GetNode<TextureButton>("PauseMenu/GoHome").Disabled = false; }
        canvas = (CanvasLayer)GetParent();
        mobileui = GetNode<Control>("Mobile");
        // GetNodeOrNull is used because the mood nodes may be absent; the static mood helpers
        // guard with IsInstanceValid for that case.
        mooddisp = GetNodeOrNull<TextureRect>("mood");
        moodanim = GetNodeOrNull<AnimationPlayer>("moodanimate");
        CurrAbil = GetNode<TextureRect>("HBoxContainer/Ability/abilityrect");
        GameManager = GetNode<GameManager>("/root/GameManager");
        CoinsLabel = GetNode<Label>("HBoxContainer/CoinTexture/CoinsLabel");
        FPSLabel = GetNode<Label>("FPSLabel");
        chatInput = GetNode<LineEdit>("ChatInput");
        msgsent = GetNode<RichTextLabel>("SentChat");
        ailabel = GetNode<RichTextLabel>("AIChat");
        // Restores the static aichat value into the toggle before its Pressed handler is attached,
        // so restoring it plays no sound.
        GetNode<CheckButton>("SentchatTex/AIToggle").ButtonPressed = aichat;  //settings
        GetNode<CheckButton>("SentchatTex/AIToggle").Pressed += PlayToggleSound;

        Equip = GetTree().GetFirstNodeInGroup("Equip") as Ability;

        meter = GetNode<Control>("Meter");

        cooldown = GetNode<TextureProgressBar>("Meter/Cooldown");

        EmerodCounter = GetNode<Label>("Emerods");
        playa = GetTree().GetFirstNodeInGroup("Player") as Node3D;
        ((ShaderMaterial)GetNode<TextureRect>("SentchatTex").Material).SetShaderParameter("Shift_Hue", 1);

        // When offline, every chat widget is hidden. The debug-and-offline block below turns some
        // of them back on with other textures.
        if (GameManager.offline)
        {
            msgsent.Visible = false;
            chatInput.Visible = false;
            GetNode<TextureRect>("ChatboxTex").Visible = false;
            GetNode<TextureRect>("SentchatTex").Visible = false;
            GetNode<Control>("SentchatTex/AIToggle").Visible = false;
        }
        if (GameManager.debug) { FPSLabel.Visible = true; }
        //DEVENV
        if (GameManager.debug && GameManager.offline)
        {
            FPSLabel.Visible = true;
            msgsent.Visible = true;
            chatInput.Visible = true;
            GetNode<TextureRect>("ChatboxTex").Texture = ResourceLoader.Load<Texture2D>("uid://bjq7c4tj1x05h");
            GetNode<TextureRect>("SentchatTex").Texture = ResourceLoader.Load<Texture2D>("uid://c00fd755ng826");
            GetNode<TextureRect>("ChatboxTex").Visible = true;
            GetNode<TextureRect>("SentchatTex").Visible = true;
        }

        pausemenu = GetNode<VBoxContainer>("PauseMenu");
        // Only TextureButton children of the pause menu get the click and hover sounds; any other
        // child is skipped.
        foreach (var button in pausemenu.GetChildren())
        {
            var button2 = button as TextureButton;
            if (button2 != null)
            {
                button2.Pressed += PlayClickSound;
                button2.MouseEntered += PlayHoverSound;
            }
        }

        HPMeter = GetNode<TextureRect>("HBoxContainer/HPMeter");

        SetMoodFilter();

        date = GameManager.compileTime.ToShortDateString().Replace("/", "");

        //connect to AbilityChanged event to refresh ability texture
        pr = playa as player;
        // The lambda keeps the subscription on pr.Equip, but RefreshAbilTex reads the Equip field
        // found through the "Equip" group.
        if (pr != null) { pr.Equip.AbilityChanged += () => { RefreshAbilTex(); }; }

        // Set ai on/off
        _on_ai_toggle_toggled(aichat);
        // Restores AI chat text that _ExitTree or ailog buffered into aichatlog while no label
        // existed.
        ailabel.Text = aichatlog;
        // Keeps the AtlasTexture references themselves, so later changes to Region change the
        // displayed icons directly.
        abiltex = CurrAbil.Texture as AtlasTexture;
        healthtex = HPMeter.Texture as AtlasTexture;
        // Without release-on-enter, the input stays in edit mode after a submit so the user can
        // type the next message at once.
        if (!Options.ReleaseInputOnEnter) { chatInput.KeepEditingOnTextSubmit = true; }
    }

    /// <summary>
    /// Tints the HUD and swaps the full-screen shader to match EmotionManager.domEmotion. The first
    /// switch sets a hue shift, for example Stress gives 0.45; the second loads a matching
    /// material. Any emotion not listed falls to hue 1 and the default material.
    /// </summary>
    public void SetMoodFilter()
    {
        var mainmat = (ShaderMaterial)GetNode<HBoxContainer>("HBoxContainer").Material;
        switch (EmotionManager.domEmotion)
        {
            case EmotionManager.Emotion.Happy:
                mainmat.SetShaderParameter("Shift_Hue", 0.1f);
                break;
            case EmotionManager.Emotion.Anger:
                mainmat.SetShaderParameter("Shift_Hue", 0.15f);
                break;
            case EmotionManager.Emotion.Stress:
                mainmat.SetShaderParameter("Shift_Hue", 0.45f);
                break;
            case EmotionManager.Emotion.Love:
                mainmat.SetShaderParameter("Shift_Hue", 0.7f);
                break;
            case EmotionManager.Emotion.Zeal:
                mainmat.SetShaderParameter("Shift_Hue", 0.5f);
                break;
            default:
                mainmat.SetShaderParameter("Shift_Hue", 1);
                break;
        }
        var rect = GetNode<ColorRect>("ScreenShader");
        switch (EmotionManager.domEmotion)
        {
            case EmotionManager.Emotion.Happy:
                rect.Material = ResourceLoader.Load<ShaderMaterial>("uid://bik1t250veunj");
                break;
            case EmotionManager.Emotion.Anger:
                rect.Material = ResourceLoader.Load<ShaderMaterial>("uid://c33or7ax1nyor");
                break;
            case EmotionManager.Emotion.Stress:
                rect.Material = ResourceLoader.Load<ShaderMaterial>("uid://qa4dc1ixlav0");
                break;
            case EmotionManager.Emotion.Love:
                rect.Material = ResourceLoader.Load<ShaderMaterial>("uid://cix5pnpf0hn76");
                break;
            case EmotionManager.Emotion.Zeal:
                rect.Material = ResourceLoader.Load<ShaderMaterial>("uid://ctjlhw3i2y11r");
                break;
            default:
                rect.Material = ResourceLoader.Load<ShaderMaterial>("uid://c0gqmd1r3iir2");
                break;
        }
    }

    /// <summary>
    /// Chooses the ability icon by moving the atlas Region to a cell picked by column and row. For
    /// example, Pickaxe uses column 2 and row 2, giving a region at (248, 300) of size 124 by 150.
    /// Abilities not listed use column 3, row 2.
    /// </summary>
    private void RefreshAbilTex()
    {
        switch (Equip.activeability)
        {
            case Ability.Equip.Pickup:
                abiltex.Region = new(new(TEXREGIONVALUE.X, TEXREGIONVALUE.Y * 2), TEXREGIONVALUE);
                break;

            case Ability.Equip.Sword:
                abiltex.Region = new(new(TEXREGIONVALUE.X * 0, TEXREGIONVALUE.Y * 3), TEXREGIONVALUE);
                break;

            case Ability.Equip.Pickaxe:
                abiltex.Region = new(new(TEXREGIONVALUE.X * 2, TEXREGIONVALUE.Y * 2), TEXREGIONVALUE);
                break;

            case Ability.Equip.Heartwand:
                abiltex.Region = new(new(TEXREGIONVALUE.X * 2, TEXREGIONVALUE.Y * 1), TEXREGIONVALUE);
                break;

            case Ability.Equip.Flag:
                abiltex.Region = new(new(TEXREGIONVALUE.X * 0, TEXREGIONVALUE.Y), TEXREGIONVALUE);
                break;

            case Ability.Equip.Crossbow:
                abiltex.Region = new(new(TEXREGIONVALUE.X * 3, TEXREGIONVALUE.Y * 0), TEXREGIONVALUE);
                break;

            case Ability.Equip.Flight:
                abiltex.Region = new(new(TEXREGIONVALUE.X * 2, TEXREGIONVALUE.Y * 3), TEXREGIONVALUE);
                break;

            case Ability.Equip.Vehicle:
                abiltex.Region = new(new(TEXREGIONVALUE.X, TEXREGIONVALUE.Y * 3), TEXREGIONVALUE);
                break;

            case Ability.Equip.Spherewand:
                abiltex.Region = new(Vector2.Zero, TEXREGIONVALUE);
                break;

            case Ability.Equip.Moneybag:
                abiltex.Region = new(new(TEXREGIONVALUE.X * 0, TEXREGIONVALUE.Y * 2), TEXREGIONVALUE);
                break;
            case Ability.Equip.RPG:
                abiltex.Region = new(new(TEXREGIONVALUE.X * 4, TEXREGIONVALUE.Y * 2), TEXREGIONVALUE);
                break;
            case Ability.Equip.Cubewand:
                abiltex.Region = new(new(TEXREGIONVALUE.X * 4, TEXREGIONVALUE.Y * 0), TEXREGIONVALUE);
                break;

            case Ability.Equip.Marker:
                abiltex.Region = new(new(TEXREGIONVALUE.X * 4, TEXREGIONVALUE.Y), TEXREGIONVALUE);
                break;
            case Ability.Equip.Coaster:
                abiltex.Region = new(new(TEXREGIONVALUE.X * 2, TEXREGIONVALUE.Y * 0), TEXREGIONVALUE);
                break;
            case Ability.Equip.Catwand:
                abiltex.Region = new(new(TEXREGIONVALUE.X, TEXREGIONVALUE.Y * 0), TEXREGIONVALUE);
                break;
            case Ability.Equip.Flashlight:
                abiltex.Region = new(new(TEXREGIONVALUE.X, TEXREGIONVALUE.Y), TEXREGIONVALUE);
                break;
            case Ability.Equip.Rifle:
                abiltex.Region = new(new(TEXREGIONVALUE.X * 3, TEXREGIONVALUE.Y), TEXREGIONVALUE);
                break;

            default:
                abiltex.Region = new(new(TEXREGIONVALUE.X * 3, TEXREGIONVALUE.Y * 2), TEXREGIONVALUE);
                break;
        }

        //Mobile UI
        if (GameManager.mobile)
        {
            if (Equip.activeability == Ability.Equip.Vehicle)
            {
                GetNode<Control>("Mobile/Onfoot").Visible = false;
                GetNode<Control>("Mobile/Vehicle").Visible = true;
            }
            else
            {
                GetNode<Control>("Mobile/Onfoot").Visible = true;
                GetNode<Control>("Mobile/Vehicle").Visible = false;
            }
        }
    }

    public override void _PhysicsProcess(double delta)
    {
        // Pressing mouse_visible also takes focus from chat, which fires _on_chat_exited and gives
        // control back.
        if (Input.IsActionJustPressed("mouse_visible")) { chatInput.ReleaseFocus(); }
        CoinsLabel.Text = GameManager.col.ToString();
        // Show PauseMenu when Esc
        if (!Load.loading && Input.IsActionJustPressed("pause"))
        {
            Input.MouseMode = Input.MouseModeEnum.Visible;
            if (GameManager.hascontrol)
            {
                ShowPauseMenu();
                GameManager.Pause();
            }
        }
        // Maps hit points onto quadrants of a 512-by-512 health atlas in pairs. For example, hp 4
        // picks region (0, 256). Zero and any value outside 0 to 6 fall to the top-left quadrant.
        switch (player.hp)
        {
            case 5 or 6:
                healthtex.Region = new(Vector2.One * 256, Vector2.One * 256);
                break;
            case 3 or 4:
                healthtex.Region = new(new(0, 256), Vector2.One * 256);
                break;
            case 1 or 2:
                healthtex.Region = new(new(256, 0), Vector2.One * 256);
                break;
            case 0:
                healthtex.Region = new(Vector2.One * 0, Vector2.One * 256);
                break;
            default:
                healthtex.Region = new(Vector2.One * 0, Vector2.One * 256);
                break;
        }
        //Ability cooldown
        if (Equip != null) { if (Equip.cooldown > 0) { meter.Visible = true; cooldown.Value = Equip.cooldown; } else { meter.Visible = false; } }
        //Handling message input
        if (focused && Input.IsActionJustPressed("send"))
        {
            // A leading '/' sends the text to handleCommands. The return skips the rest of the
            // frame, and handleCommands clears the input and releases focus itself.
            if (chatInput.Text.Length > 0 && chatInput.Text[0] == '/') { handleCommands(); return; }
            if (!GameManager.offline)
            {
                // msgsent is visible when AI chat is off, and then SendMessage is used; with AI
                // chat on, SendMessageGlobal is used. Offline, nothing is sent and the text stays.
                if (msgsent.Visible)
                {
                    if (chatInput.Text != string.Empty) { KaiMultiplayer.SendMessage(chatInput.Text); }
                    chatInput.Text = string.Empty;
                }
                else
                {
                    if (chatInput.Text != string.Empty) { KaiMultiplayer.SendMessageGlobal(chatInput.Text); }
                    chatInput.Text = string.Empty;
                }
            }
            //Release Chat Input on send
            if (Options.ReleaseInputOnEnter == true) { chatInput.ReleaseFocus(); }
        }
        //Enter Typing Mode
        if (Input.IsActionJustPressed("chatshortcut")) { chatInput.CallDeferred("grab_focus"); }
    }

    private void ShowPauseMenu()
    {
        // Refreshes the emerod count each time the menu opens.
        EmerodCounter.Text = "x" + GameManager.emerodcount;
        EmerodCounter.Visible = true;
        pausemenu.Visible = true;
    }

    /// <summary>
    /// Clearing hascontrol while typing keeps chat keys from reaching gameplay and blocks the pause
    /// check in _PhysicsProcess.
    /// </summary>
    public void _on_chat_focus()
    {
        focused = true;
        GameManager.hascontrol = false;
    }
    public void _on_chat_exited()
    {
        focused = false;
        GameManager.hascontrol = true;
    }

    /// <summary>
    /// Static so any code can post a chat line; lines are dropped when the label has been freed.
    /// </summary>
    public static void log(string message)
    {
        if (GodotObject.IsInstanceValid(msgsent))
        {
            msgsent.Text += message + "\n";
        }
    }
    /// <summary>
    /// The validity check is on msgsent. When it fails, the line is buffered in aichatlog, which
    /// the next _Ready copies into ailabel.
    /// </summary>
    public static void ailog(string message)
    {
        if (GodotObject.IsInstanceValid(msgsent))
        {
            ailabel.Text += message + "\n";
        }
        else
        {
            aichatlog += message + "\n";
        }
    }

    private void _on_resume_pressed()
    {
        EmerodCounter.Visible = false;
        pausemenu.Visible = false;
        // Calls the same GameManager.Pause that _PhysicsProcess called when it opened the menu.
        GameManager.Pause();
    }

    private void _on_menu_pressed()
    {
        GameManager.Pause();
        Visible = false;
        // Saves flags before loading the menu scene.
        Flags.SaveData();
        GetNode<Load>("/root/Load").LoadScene("uid://et0uuyltq600");
    }

    private void _on_reset_position_pressed()
    {
        EmerodCounter.Visible = false;
        pausemenu.Visible = false;
        // Puts the player back at player.initpos and zeroes its velocity when the node is a
        // player, so it does not keep its old momentum.
        playa.Position = player.initpos;
        (playa as player)?.SetVelocity(Vector3.Zero);
        GameManager.Pause();
    }

    /// <summary>
    /// If editing stops while the field still has focus, such as after a submit, editing is
    /// restarted so the input stays active.
    /// </summary>
    private void _on_chat_input_editing_toggled(bool editing)
    {
        if (chatInput.HasFocus() && editing == false)
        {
            chatInput.Edit();
        }
    }

    private void _on_reset_level_pressed()
    {
        GameManager.Pause();
        Visible = false;
        // Reloads the current scene from its own file path through the Load node.
        GetNode<Load>("/root/Load").LoadScene(GetTree().CurrentScene.SceneFilePath);
    }

    private void _on_go_home_pressed()
    {
        GameManager.Pause();
        Visible = false;
        // Unlike the menu and shutdown buttons, this path loads the scene without calling
        // Flags.SaveData.
        GetNode<Load>("/root/Load").LoadScene("uid://catiwfn1elcm3");
    }

    private void _on_shutdown_pressed()
    {
        Flags.SaveData();
        GetTree().Quit();
    }

    private void _on_status_pressed()
    {
        // Status replaces the pause menu; the progress panel below opens on top of it instead.
        status.Visible = true;
        pausemenu.Visible = false;
    }

    private void _on_progress_pressed()
    {
        progress.Visible = true;
    }

    /// <summary>
    /// Runs only when the emotion differs from EmotionManager.prevEmotion and the display exists.
    /// It plays "move", sets the icon, shows it for 5000 ms, then hides it if the node still
    /// exists. An unlisted emotion returns after the animation has started, with the icon neither
    /// changed nor shown.
    /// </summary>
    public static async void updateMoodTex(EmotionManager.Emotion emo)
    {
        if (EmotionManager.prevEmotion != emo && GodotObject.IsInstanceValid(mooddisp))
        {
            moodanim.Play("move");
            switch (emo)
            {
                case EmotionManager.Emotion.Happy:
                    mooddisp.Texture = ResourceLoader.Load<Texture2D>("uid://dpfdwetxf288v");
                    break;
                case EmotionManager.Emotion.Stress:
                    mooddisp.Texture = ResourceLoader.Load<Texture2D>("uid://b7qny6ds64vuy");
                    break;
                case EmotionManager.Emotion.Love:
                    mooddisp.Texture = ResourceLoader.Load<Texture2D>("uid://cm4t1l240l403");
                    break;
                case EmotionManager.Emotion.Zeal:
                    mooddisp.Texture = ResourceLoader.Load<Texture2D>("uid://b5cu70870so4q");
                    break;
                case EmotionManager.Emotion.Anger:
                    mooddisp.Texture = ResourceLoader.Load<Texture2D>("uid://d2ddtj8dm8gst");
                    break;

                default:
                    return;
            }
            mooddisp.Visible = true;
            await Task.Delay(5000);
            // The HUD may be freed during the delay, for example by a scene change, so the node is
            // checked again before use.
            if (!GodotObject.IsInstanceValid(mooddisp)) { return; }
            mooddisp.Visible = false;
        }
    }

    private void _on_pause_menu_visibility_changed()
    {
        // With a gamepad connected, focus goes to Resume so the menu can be used without a mouse.
        if (Input.GetConnectedJoypads().Count > 0)
        {
            GetNode<Control>("PauseMenu/Resume").GrabFocus();
        }
        // On mobile, the touch UI flips on every visibility change. It stays opposite to the pause
        // menu only if the two start in opposite states.
        if (GameManager.mobile)
        {
            if (mobileui.Visible)
            {
                mobileui.Visible = false;
            }
            else
            {
                mobileui.Visible = true;
            }
        }
    }

    /// <summary>
    /// These statics are set by each _Ready, so the static helpers always reach the most recently
    /// built HUD.
    /// </summary>
    private static RichTextLabel ailabel;
    private static RichTextLabel msgsent;
    private static TextureRect mooddisp;
    private static AnimationPlayer moodanim;

    /// <summary>
    /// Holds AI chat text between HUD instances; _ExitTree writes into it and _Ready reads from it.
    /// </summary>
    private static string aichatlog = string.Empty;

    private void _on_ai_toggle_toggled(bool toggle)
    {
        // Offline, the toggle is ignored and the stored aichat value stays as it was.
        if (GameManager.offline) { return; }
        aichat = toggle;

        if (aichat)
        {
            ailabel.Visible = true;
            msgsent.Visible = false;
            var chat = GetNode<TextureRect>("SentchatTex");
            chat.Texture = ResourceLoader.Load<Texture2D>("uid://cmpg1hirv4ump");
            // SentchatTex and ChatboxTex end up sharing one material object, so a hue set through
            // either one changes both.
            var mat = (ShaderMaterial)chat.Material;
            mat.SetShaderParameter("Shift_Hue", -0.25f);
            chat.Material = mat;
            GetNode<TextureRect>("ChatboxTex").Material = mat;
        }
        else
        {
            var chat = GetNode<TextureRect>("SentchatTex");
            chat.Texture = ResourceLoader.Load<Texture2D>("uid://bbq3s06sd6w67");
            var mat = (ShaderMaterial)chat.Material;
            mat.SetShaderParameter("Shift_Hue", 1);
            ailabel.Visible = false;
            msgsent.Visible = true;
            GetNode<TextureRect>("ChatboxTex").Material = mat;
        }
    }

    //Commands
    private void handleCommands()
    {
        // Commands must match exactly. Anything else is reported with its slashes removed, so
        // "/fly" logs "Unknown command 'fly'".
        if (chatInput.Text == "/noai")
        {
            Flags.array[(int)Flags.Saves.GPT] = false;
        }
        else if (chatInput.Text == "/online")
        {
            KaiMultiplayer.SendCommand("/online", "");
        }
        else
        {
            log("Unknown command '" + chatInput.Text.Replace("/", "") + "'");
        }
        chatInput.Text = "";
        chatInput.ReleaseFocus();
    }
    /// <summary>
    /// Saves the AI label text so the next HUD instance can restore it.
    /// </summary>
    public override void _ExitTree() { aichatlog = ailabel.Text; }

    /// <summary>
    /// Shows the texture at path on the mood display at a fixed spot for time milliseconds. After
    /// the delay it hides the display and puts it back at the position it had before the call.
    /// </summary>
    public static async void showImg(string path, int time = 5000)
    {
        Vector2 pos = mooddisp.Position;
        mooddisp.Position = new Vector2(403, 174);
        mooddisp.Texture = ResourceLoader.Load<Texture2D>(path);
        mooddisp.Visible = true;
        await Task.Delay(time);
        if (!GodotObject.IsInstanceValid(mooddisp)) { return; }

        mooddisp.Visible = false;
        mooddisp.Position = pos;
    }

    public void SetScreenShader(ShaderMaterial newshader)
    {
        var rect = GetNode<ColorRect>("ScreenShader");
        rect.Material = newshader;
    }

    /// <summary>
    /// Converts a virtual stick into movement actions, with the magnitude as strength. For (-0.6,
    /// 0.3), move_right is released, move_left is pressed at 0.6, move_forward is released and
    /// move_back is pressed at 0.3. Zero on an axis presses the left or forward action at strength
    /// 0.
    /// </summary>
    private void OnVStickChange(Vector2 vector)
    {
        if (vector.X > 0)
        {
            Input.ActionRelease("move_left");
            Input.ActionPress("move_right", vector.X);
        }
        else
        {
            Input.ActionRelease("move_right");
            Input.ActionPress("move_left", -vector.X);
        }
        if (vector.Y > 0)
        {
            Input.ActionRelease("move_forward");
            Input.ActionPress("move_back", vector.Y);
        }
        else
        {
            Input.ActionRelease("move_back");
            Input.ActionPress("move_forward", -vector.Y);
        }
    }

    /// <summary>
    /// These three handlers play short UI sounds through the AudioManager autoload found in _Ready.
    /// </summary>
    private void PlayToggleSound()
    {
        Audio.Play((int)AudioManager.Ids.ButtonPush);
    }
    private void PlayClickSound()
    {
        Audio.Play((int)AudioManager.Ids.MenuSelect);
    }
    private void PlayHoverSound()
    {
        Audio.Play((int)AudioManager.Ids.MenuHover);
    }
}
