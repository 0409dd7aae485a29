/*
 * Drives a first-person HUD: an inventory grid with per-item popups, a five-slot hotbar, a pause
 * menu, a debug status label, a sale counter and, on mobile, a stick mapped to UI actions. _Ready
 * caches scene nodes, starts LoadIcons to render every item model once into a shared static icon
 * list, and connects to the player's ability signals so pickups rebuild the bar and selection
 * changes move its outline. Opening the inventory rebuilds its buttons from ItemManager.Inventory,
 * using Create3DIcon, which builds one live, spinning viewport per item type and caches it. Popup
 * choices equip, drop or start a combine that a second button click completes. A static label
 * reference and timer let the static PrintStatus write to the label and let _PhysicsProcess fade
 * it.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class FirstPersonGUI : Control
{
    VBoxContainer PauseMenu;
    SubViewport viewport;
    Control InvParent;
    Control MobileParent;
    MeshInstance3D itempreview;
    GridContainer Inventory;
    GridContainer WInventory;
    FirstPersonPlayer Playa;
    AudioManager Audio;
    Label ItemDesc;
    ProgressBar HealthBar;
    ProgressBar StaminaBar;
    ProgressBar StressBar;
    TextureRect InvBackground;
    TextureRect WInvBackground;
    Label SaleLabel;
    HBoxContainer BottomBar;
    ShaderMaterial Outline;
    TextureButton[] baricons = new TextureButton[5];
    /// <summary>
    /// Any value of 5 or more matches no bar icon, so nothing counts as selected until
    /// SelectBarIcon stores a valid index.
    /// </summary>
    byte selectedbar= 253;
    bool combining = false;
    /// <summary>
    /// Inventory index of the item picked with "Combine". ItemButtonPressed reads it only while
    /// combining is true.
    /// </summary>
    int currentCombine = 0;

    //you must store the label as a static C# property to get the static Godot property.
    static Label LabelReference;

    /// <summary>
    /// Seconds left before the status label starts fading. PrintStatus resets it to DisplayDelay.
    /// </summary>
    static float DisplayTimer;
    const float DisplayDelay = 5.0f;
    /// <summary>
    /// One texture per PropDataArray entry, indexed by item type value. Being static, it is filled
    /// once and shared by later instances.
    /// </summary>
    static List<ImageTexture> IconTexture;
    /// <summary>
    /// Caches one viewport texture per item type, so repeated inventory rebuilds do not create new
    /// SubViewports.
    /// </summary>
    Dictionary<ItemManager.Types , ViewportTexture> ItemTextures = new Dictionary<ItemManager.Types, ViewportTexture>();
    /// <summary>
    /// Every mesh made by Create3DIcon, spun each physics tick so the live icons rotate.
    /// </summary>
    List<MeshInstance3D> Meshie = new List<MeshInstance3D>();
    public override void _Ready()
    {
        Outline = GD.Load<ShaderMaterial>("res://Assets/Resources/shader/outline.tres");
        if(!GameManager.mobile)
        {
            // On desktop MobileParent stays null, so each later use of it sits behind a
            // GameManager.mobile check.
            GetNode<Control>("Mobile").QueueFree();
        }
        else
        {
            MobileParent = GetNode<Control>("Mobile");
            MobileParent.Visible = true;
        }
        Inventory = GetNode<GridContainer>("InvParent/Inventory");
        WInventory = GetNode<GridContainer>("InvParent/WeaponINV");
        InvParent = GetNode<Control>("InvParent");
        itempreview = GetNode<MeshInstance3D>("SubViewport/Preview");
        InvBackground = GetNode<TextureRect>("InvParent/InvBackground");
        WInvBackground = GetNode<TextureRect>("InvParent/WeaponINVBackground");
        // The player must be in the "Player" group: the Connect calls at the end of _Ready
        // dereference Playa.ability.
        Playa = GetTree().GetFirstNodeInGroup("Player") as FirstPersonPlayer;
        // LoadIcons first reads viewport only after an await. By then the rest of _Ready has run
        // and assigned viewport, although that assignment comes later in this method.
        LoadIcons();
        Input.MouseMode = Input.MouseModeEnum.Captured;
        PauseMenu = GetNode<VBoxContainer>("PauseMenu");
        // (Ensure the node name in the scene matches EXACTLY)

        viewport = GetNode<SubViewport>("SubViewport");
        ItemDesc = GetNode<Label>("InvParent/ItemDesc");
        HealthBar = GetNode<ProgressBar>("InvParent/HealthBar");
        StaminaBar = GetNode<ProgressBar>("InvParent/StaminaBar");
        StressBar = GetNode<ProgressBar>("InvParent/StressBar");
        Audio=GetNode<AudioManager>("/root/AudioManager");
        LabelReference = GetNode<Label>("Status");
        BottomBar = GetNode<HBoxContainer>("BottomBar");
        SaleLabel = GetNode<Label>("SaleLabel");


        // Subscribe to the reload signal in FirstPersonAbility.
        Playa.ability.Connect("PickedUp", new Callable(this, "ReloadBar"));

        // And also subscribe to the new selection signal.
        Playa.ability.Connect("BarSelected", new Callable(this, "SelectBarIcon"));
    }
    private async void LoadIcons()
    {
        // The static list stays non-null after the first run, so later instances reuse the
        // rendered icons instead of re-rendering.
        if (IconTexture == null)
        {
            IconTexture = new List<ImageTexture>();
            for (int i = 0; i < ItemManager.PropDataArray.Length; i++)
            {
                // The placeholder is added before the skip check, so list indices stay aligned
                // with item type values even for items without a model.
                IconTexture.Add(new ImageTexture());
                // A model path shorter than two characters counts as no model, and that slot keeps
                // its empty texture.
                if (ItemManager.PropDataArray[i].ModelPath.Length < 2)
                    continue;
                itempreview.Mesh = GD.Load<Mesh>(ItemManager.PropDataArray[i].ModelPath);
                itempreview.RotationDegrees = ItemManager.GetIconRotation((ItemManager.Types)i);
                itempreview.GlobalPosition = ItemManager.GetIconPosition((ItemManager.Types)i);
                itempreview.Scale = Vector3.One * ItemManager.GetIconScale((ItemManager.Types)i);
                // Waits until the frame is drawn, so the viewport texture holds this mesh rather
                // than the previous one.
                await ToSignal(RenderingServer.Singleton, "frame_post_draw");
                // The image is duplicated so that later renders of the next item do not alter this
                // stored icon.
                Image img = viewport.GetTexture().GetImage().Duplicate() as Image;
                IconTexture[i] = ImageTexture.CreateFromImage(img);
            }
        }
    }

    public override void _PhysicsProcess(double delta)
    {
        if (IsInstanceValid(LabelReference))
        {
            // Timer logic for status label
            if (DisplayTimer > 0) DisplayTimer -= (float)delta;
            // After the 5-second delay, alpha drops by delta/2 each tick, so a fully opaque label
            // fades out in about 2 seconds.
            if (DisplayTimer <= 0 && LabelReference.Modulate.A > 0)
            {
                LabelReference.Modulate -= new Color(0, 0, 0, (float)delta / 2);
            }
        }
        foreach (MeshInstance3D item in Meshie)
        {
            // Spins at one radian per second around the vertical axis.
            item.RotateY((float)delta);
        }
    }

    /// <summary>
    /// Clears every outline, then toggles: choosing the selected index again deselects it. For
    /// example, with selectedbar 2 and index 2 without reload, selectedbar becomes 6 and no icon is
    /// outlined. An out-of-range index or an empty slot returns after clearing and leaves
    /// selectedbar unchanged.
    /// </summary>
    private void SelectBarIcon(byte index, bool reload = false)
    {
        // Reset the material for all icons.
        foreach (TextureButton btn in baricons)
        {
            if (btn != null && IsInstanceValid(btn) && btn.Material != null)
            {
                btn.Material = null;
            }
        }
        // Make sure the index is valid before proceeding.
        if (index >= baricons.Length)
            return;

        // Verify that this element isn’t null.
        if (baricons[index] == null)
            return;
        if (selectedbar != index || reload == true)
        {
            baricons[index].Material = Outline;
            selectedbar = index;
        }
        else
        {
            selectedbar = 6;
        }
    }
    private void ReloadBar()
    {
        // The bar shows the first inventory items; an empty slot has no button.
        foreach (Node node in BottomBar.GetChildren())
        {
            node.QueueFree();
        }
        // A fresh array drops references to the buttons just queued for freeing.
        baricons = new TextureButton[5];
        // Stops at five or at the inventory size. With three items, slots 3 and 4 stay null, and
        // SelectBarIcon skips them.
        for (int i = 0; i < baricons.Length && i < ItemManager.Inventory.Count; i++)
        {
            baricons[i] = new TextureButton() { TextureNormal = Create3DIcon(ItemManager.Inventory[i].type), StretchMode = TextureButton.StretchModeEnum.Scale, IgnoreTextureSize = true, CustomMinimumSize = new Vector2(64, 64) };
            BottomBar.AddChild(baricons[i]);
        }
        // reload is true so the current slot is outlined again, even though selectedbar already
        // equals it and would otherwise toggle off.
        SelectBarIcon(Playa.ability.itemSlot, true);
    }
    ViewportTexture Create3DIcon(ItemManager.Types type)
    {
        if(ItemTextures.ContainsKey(type))
        {
            return ItemTextures[type];
        }
        
        // Each icon gets its own 3D world, so its mesh and camera see nothing else. The texture is
        // 200 by 200.
        SubViewport svp = new SubViewport() { TransparentBg = true, OwnWorld3D = true, Size = Vector2I.One * 200 };
        AddChild(svp);

        Camera3D cam = new Camera3D() { Fov = 47 };

        MeshInstance3D mesh = new MeshInstance3D()
        {
            Mesh = GD.Load<Mesh>(ItemManager.PropDataArray[(int)type].ModelPath),
            RotationDegrees = ItemManager.GetIconRotation(type),
            Position = ItemManager.GetIconPosition(type),
            Scale = Vector3.One * ItemManager.GetIconScale(type),
        };
        // The camera sits one unit along +Z and, by Camera3D default, looks down -Z toward the
        // mesh at the icon position.
        cam.Position = new Vector3(0, 0, 1);
        Meshie.Add(mesh);
        svp.AddChild(mesh);
        svp.AddChild(cam);
        // Unshaded drawing shows the model without lighting, since this isolated world has no
        // lights added.
        svp.DebugDraw = Viewport.DebugDrawEnum.Unshaded;
        ViewportTexture texture = svp.GetTexture();
        // A ViewportTexture keeps updating from the viewport, so the cached icon shows the mesh
        // spinning.
        ItemTextures[type] = texture;

        return texture;
    }
    private void ReloadInv()
    {
        // Reopening the inventory cancels any pending combine.
        combining = false;
        // Bails until LoadIcons has added an entry for every item type, which leaves both the bar
        // and the grid unrebuilt.
        if (IconTexture.Count < ItemManager.PropDataArray.Length)
            return;
        ReloadBar();
        foreach (Node node in Inventory.GetChildren())
        {
            node.QueueFree();
        }
        foreach (Node node in WInventory.GetChildren())
        {
            node.QueueFree();
        }
        int index = 0;
        foreach (Prop prop in ItemManager.Inventory)
        {
            TextureButton button = new TextureButton();
            var popUp = new PopupMenu();
            button.AddChild(popUp);
            popUp.AddItem("Equip",-1, 0);
            popUp.AddItem("Drop",-1, 0);
            popUp.AddItem("Combine",-1, 0);
            
            popUp.Visible = false;
            popUp.Position = (Vector2I)button.Position;
            button.MouseDefaultCursorShape = CursorShape.PointingHand;
            button.CustomMinimumSize = new Vector2(256, 256);
            button.StretchMode = TextureButton.StretchModeEnum.Scale;
            button.IgnoreTextureSize = true;
            

            if (index == Playa.ability.itemSlot)
                button.Material = Outline;

            button.TextureNormal = Create3DIcon(prop.type);
            // Store the index in a variable captured by the lambda
            int currentIndex = index;

            button.Pressed += () => ItemButtonPressed(currentIndex, popUp);
            popUp.IndexPressed += (i) => InvPopupPressed(i, currentIndex);

            
            // Mouse hover events.
            button.MouseEntered += () => ItemButtonHover((int)prop.type);

            Inventory.AddChild(button);
            index++;
        }
    }

    /// <summary>
    /// Popup item 0 equips, 1 drops and 2 starts a combine. Equip and drop close the inventory and
    /// return control, while combine leaves it open for the second click.
    /// </summary>
    private void InvPopupPressed(long index, int slot)
    {
        switch (index)
        {
            case 0:
                
                Playa.ability.ChangeSlot((byte)slot);
                InvParent.Visible = false;
                FirstPersonPlayer.hascontrol = true;
                Input.MouseMode = Input.MouseModeEnum.Captured;
                BottomBar.Visible = true;
                if(GameManager.mobile)
                {
                    MobileParent.Visible = true;
                }
                ReloadBar();
                break;
            case 1:
                Playa.ability.Drop(slot);
                InvParent.Visible = false;
                FirstPersonPlayer.hascontrol = true;
                Input.MouseMode = Input.MouseModeEnum.Captured;
                BottomBar.Visible = true;
                if (GameManager.mobile)
                {
                    MobileParent.Visible = true;
                }
                ReloadBar();
                break;
            case 2:
                currentCombine = slot;
                combining = true;
                break;
        }

    }
    public static void PrintStatus(string TextOut)
    {
        if (IsInstanceValid(LabelReference) && GameManager.debug)
        { 
            // Set the new text.
            
            LabelReference.Modulate = new Color(1,1,1,1);
            DisplayTimer = DisplayDelay;
            
            
            // string.Join with a single element returns that element, so this simply appends a
            // newline and TextOut.
            if (LabelReference.GetLineCount()<5)
            {
                LabelReference.Text += string.Join(LabelReference.Text, $"\n{TextOut}");
            }
            else
            {
                LabelReference.Text += string.Join(LabelReference.Text, $"\n{TextOut}");
                // Once five or more lines show, the text is split on newline characters with
                // empties removed, and the oldest line is dropped. For example, lines a to e plus
                // f become b to f.
                string[] txttmp = LabelReference.Text.Split(System.Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
                LabelReference.Text = string.Join(System.Environment.NewLine, txttmp);
            }
        }
    }

    private void _on_Inventory_resized()
    {
        // Keeps the background rect exactly covering the item grid.
        InvBackground.Position = Inventory.Position;
        InvBackground.Size = Inventory.Size;
    }
    private void _on_WeaponINV_resized()
    {
        WInvBackground.Position = WInventory.Position;
        WInvBackground.Size = WInventory.Size;
    }

    void ItemButtonHover(int itemId)
    {
        ItemManager.Types type = (ItemManager.Types)itemId;
        string itemName = type.ToString();
        string itemDescription = "NEED TO ADD DESCRIPTION";
        ItemDesc.Text = $"{itemName}\n{itemDescription}";
    }

    /// <summary>
    /// Outside a combine, a click opens the item's popup in a 25 by 25 rect at the mouse. During a
    /// combine, the click picks the second item.
    /// </summary>
    private void ItemButtonPressed(int slot, PopupMenu pmenu)
    {
        if (combining == false)
        {
            pmenu.Popup(new Rect2I((Vector2I)GetGlobalMousePosition(), 25, 25));
        }
        else
        {
            Prop prop=ItemManager.Inventory[currentCombine];
            Prop prop2 = ItemManager.Inventory[slot];
            // The only valid pair is a first item with "battery" metadata and a second item of
            // type Battery. The battery's value moves onto the first item, and the battery leaves
            // the inventory and is freed. combining stays true here, and ReloadInv clears it on
            // the next open.
            if (prop.HasMeta("battery") && prop2.type == ItemManager.Types.Battery)
            {
                ItemManager.Inventory.Remove(prop2);
                prop2.QueueFree();
                prop.SetMeta("battery", prop2.GetMeta("battery"));
                InvParent.Visible = false;
                FirstPersonPlayer.hascontrol = true;
                Input.MouseMode = Input.MouseModeEnum.Captured;
                BottomBar.Visible = true;
                if (GameManager.mobile)
                {
                    MobileParent.Visible = true;
                }
                return;
            }
            else
            {
                ItemDesc.Text = "Invalid combination";
                combining = false;
            }
        }

        
    }
    public void UpdateSaleText(float currentSale, float requiredSale)
    {
        if(SaleLabel.Visible==false)
        {
            SaleLabel.Visible = true;
        }
        // For example, 12.5 and 100 produce "$12.5/$100".
        SaleLabel.Text = "$" + currentSale.ToString() + "/$" + requiredSale.ToString();
    }
    public override void _UnhandledInput(InputEvent @event)
    {
        if (@event.IsActionPressed("inventory"))
        {
            // The inventory key is ignored until LoadIcons has created the icon list.
            if (IconTexture == null)
                return;
            ReloadInv();
            HealthBar.Value = Playa.health;
            StaminaBar.Value = Playa.stamina;
            StressBar.Value = Playa.stress;
            InvParent.Visible = !InvParent.Visible;
            // The menu-mode branch runs only when the inventory just opened from captured-mouse
            // gameplay. Every other case restores gameplay control.
            if (InvParent.Visible && Input.MouseMode == Input.MouseModeEnum.Captured)
            {
                
                if(GameManager.mobile)
                {
                    MobileParent.Visible = false;
                }
                FirstPersonPlayer.hascontrol = false;
                Input.MouseMode = Input.MouseModeEnum.Visible;
                Audio.Play((int)AudioManager.Ids.MenuSelect, 1);
                BottomBar.Visible = false;
            }
            else
            {
                FirstPersonPlayer.hascontrol = true;
                if (GameManager.mobile)
                {
                    MobileParent.Visible = true;
                }
                Input.MouseMode = Input.MouseModeEnum.Captured;
                BottomBar.Visible = true;
            }
        }
        // Pause Menu Toggle using "pause" action
        if (@event.IsActionPressed("pause"))
        {
            // Toggle the PauseMenu's visibility.
            if (!PauseMenu.Visible && !InvParent.Visible)
            {
                GetTree().Paused = true;
                Input.MouseMode = Input.MouseModeEnum.Visible;
                PauseMenu.Visible = true;
            }
            else if (PauseMenu.Visible)
            {
                GetTree().Paused = false;
                Input.MouseMode = Input.MouseModeEnum.Captured;
                PauseMenu.Visible = false;
            }
        }
    }
    /// <summary>
    /// A zero component falls into the else branch and presses ui_left or ui_up with strength 0.
    /// </summary>
    private void OnVStickChange(Vector2 vector)
    {
        // For example, (0.5, -0.3) releases ui_left and presses ui_right at 0.5, then releases
        // ui_down and presses ui_up at 0.3.
        if (vector.X > 0)
        {
            Input.ActionRelease("ui_left");
            Input.ActionPress("ui_right", vector.X);
        }
        else
        {
            Input.ActionRelease("ui_right");
            Input.ActionPress("ui_left", -vector.X);
        }
        if (vector.Y > 0)
        {
            Input.ActionRelease("ui_up");
            Input.ActionPress("ui_down", vector.Y);
        }
        else
        {
            Input.ActionRelease("ui_down");
            Input.ActionPress("ui_up", -vector.Y);
        }
    }
}
