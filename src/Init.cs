/*
 * Startup scene that loads settings and the save slot, clears the debug flag outside debug builds,
 * lowers rendering cost on Android, connects multiplayer, creates user content folders if missing,
 * then switches to the main menu.
 */
using Godot;
using System;
using static Flags;

public partial class Init : Control
{
	public override void _Ready()
	{
        Flags.LoadSettings();
        //Debugbuild
        if(!OS.HasFeature("debug")){
		    GameManager.debug = false;
        }
        // saveSlot resolves through the static import of Flags.
        Flags.loadData(saveSlot);
        if (OS.GetName() == "Android")
        {
            OS.RequestPermissions();
            // Renders 3D at 65% resolution, so a 1920-pixel-wide viewport renders 1248 pixels
            // wide.
            GetViewport().Scaling3DScale = 0.65f;
            DisplayServer.WindowSetVsyncMode(DisplayServer.VSyncMode.Disabled);
            Engine.MaxFps = 30;
        }
        KaiMultiplayer.Connect();
        // Images and Skins are only created together with a missing UserContent folder.
        if(!DirAccess.DirExistsAbsolute(ProjectSettings.GlobalizePath("res://GameData/UserContent"))){
            DirAccess.MakeDirAbsolute(ProjectSettings.GlobalizePath("res://GameData/UserContent"));
            DirAccess.MakeDirAbsolute(ProjectSettings.GlobalizePath("res://GameData/UserContent/Images"));
            DirAccess.MakeDirAbsolute(ProjectSettings.GlobalizePath("res://GameData/UserContent/Skins"));
        }
        //Load main menu
        GetTree().CallDeferred("change_scene_to_file", "uid://et0uuyltq600");
	}

}
