/*
 * A NinePatchRect progress panel that shows one tile per area in a grid and turns the global save
 * flags in Flags.array into what each tile shows. When updateTex runs, a visited area gets a new
 * texture, and the tile's first two child marks light up for that area's two collectables, with a
 * third mark when both are set. A left click on a tile, accepted only while the current scene is
 * named "Interior", unpauses the tree, hides the panel, gives control back through
 * GameManager.hascontrol and asks the Load autoload to load that area's scene. _Ready must run
 * before updateTex, because updateTex walks the tiles list that _Ready fills.
 */
using Godot;
using System;
using System.Collections.Generic;

// Stats Tracking
public partial class Progress : NinePatchRect
{
	/// <summary>
	/// Grid whose direct children are the area tiles; it is an exported field, so it has to be
	/// assigned in the scene or _Ready fails on first access.
	/// </summary>
	[Export] GridContainer g;
	/// <summary>
	/// Tiles in grid child order; it is filled once in _Ready and only read after that.
	/// </summary>
	List<TextureRect> tiles = [];
	public override void _Ready()
	{
		// Every grid child is treated as a TextureRect tile, and tiles keeps the grid's child order.
		// Each handler is given the tile's node name, and TilePressed switches on that name, so
		// renaming a tile in the scene changes which destination it maps to.
		foreach (var c in g.GetChildren()) 
		{
			// The "as" casts yield null for a child that is not a TextureRect, so every grid child
			// has to be a TextureRect for updateTex and the input hookup to work.
			tiles.Add(c as TextureRect); 
			(c as Control).GuiInput += (e) => TilePressed(e, c.Name); 
		}  
	}

	/// <summary>
	/// Refreshes the tiles every time it is called, so the panel shows the current flags whenever
	/// its visibility changes, not only when it is first built.
	/// </summary>
	void _on_visibility_changed()
	{
		updateTex();
	}
	
	/// <summary>
	/// The loop matches each tile's node name to a hard-coded case; a tile whose name matches no
	/// case keeps its scene texture and marks untouched.
	/// </summary>
	void updateTex()
	{
		for (int i = 0; i < tiles.Count; i++)
		{
			TextureRect tmp = tiles[i];
			string nme = tmp.Name;
			// Reads the shared static flag array once per tile; every case indexes it with a
			// Flags.Saves value cast to int.
			var arr = Flags.array!;
			// Each case has the same shape: an optional texture swap gated by a Visited flag, then
			// two flag checks on children 0 and 1, then child 2 when both are set. Marks are only
			// ever switched on here, so a mark that was shown stays shown even if its flag later
			// reads false.
			switch (nme) 
			{
				// If the number of children == 3 that means its completely done
				case "Outdoors":
				{
					// x counts earned marks for this tile. With OutdoorEmerod set and OutdoorRoom unset, x
					// ends at 1 and the third mark stays hidden.
					int x = 0;
					// Children are taken by position, so each tile needs at least three children
					// in this order: first mark, second mark, completion mark.
					var c = tmp.GetChildren();
					if (arr[(int)Flags.Saves.OutdoorEmerod]) {
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}	
					if (arr[(int)Flags.Saves.OutdoorRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					// x can only reach 2 when both flags above are true. For example, with
					// OutdoorEmerod and OutdoorRoom both set, x goes 0, 1, 2 and child 2 appears.
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true; 
					}
					break;	
				}
				case "Interior":
				{
					// The Outdoors case has no texture swap, but every other tile changes its
					// image once its area has been entered or visited.
					if (arr[(int)Flags.Saves.EnteredCastle]) 
					{
						// This runs on every refresh while the flag is set, and GD.Load returns
						// the cached resource after the first load.
						tmp.Texture = GD.Load<Texture2D>("uid://b13drnpt3v8o1");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[(int)Flags.Saves.IndoorEmerod])
					{	
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[(int)Flags.Saves.IndoorRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2) 
					{
						(c[2] as TextureRect).Visible = true; 
					}
					break;
				}
				case "HolidayTown":
				{
					if (arr[(int)Flags.Saves.VisitedHolidayTown]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://d4f6q4qcbjwtt");
					}
					var c = tmp.GetChildren();
					int x = 0;
					// Here the first mark follows HolidayTownEmerod and the second follows HolidayTownRoom,
					// the reverse of the flag order the other tiles use.
					if (arr[(int)Flags.Saves.HolidayTownEmerod])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[(int)Flags.Saves.HolidayTownRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2) 
					{
						(c[2] as TextureRect).Visible = true; 
					}
					break;
				}
				case "Factory":
				{
					if (arr[(int)Flags.Saves.VisitedFactory]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://dx2bfw3lyg3d8");
					}
					int x = 0;
					var c = tmp.GetChildren();
					// Here the first mark follows a Key flag instead of an Emerod flag; Chess,
					// Tower, Cave, InteriorB, KittenGraveyard and Swamp use the same pairing.
					if (arr[(int)Flags.Saves.FactoryKey])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}	
					if (arr[(int)Flags.Saves.FactoryRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2) 
					{
						(c[2] as TextureRect).Visible = true; 
					}
					break;
				}
				case "Ctf":
				{
					if (arr[(int)Flags.Saves.VisitedCtf]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://olpfxwy2863v");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[(int)Flags.Saves.CtfEmerod]) 
					{	
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[(int)Flags.Saves.CtfRoom])  
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2) 
					{
						(c[2] as TextureRect).Visible = true; 
					}
					break;
				}
				case "BrisaNia":
				{
					if (arr[(int)Flags.Saves.VisitedSL]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://cye075qcfk3fu");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[(int)Flags.Saves.SLEmerod])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[(int)Flags.Saves.SLRoom]) 
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2) 
					{
						(c[2] as TextureRect).Visible = true; 
					}
					break;
				}
				case "Chess":
				{
					// Worked case: VisitedChess true, ChessKey true, ChessRoom false swaps the
					// texture and shows child 0, while x stays at 1, so child 1 and child 2 remain
					// hidden.
					if (arr[(int)Flags.Saves.VisitedChess]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://hrt6m1ym11un");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[(int)Flags.Saves.ChessKey])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[(int)Flags.Saves.ChessRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true;
					}  
					break;
				}
				case "City":
				{
					if (arr[(int)Flags.Saves.VisitedCity])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://bmjtj6v3mvosq");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[(int)Flags.Saves.CityEmerod]) 
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[(int)Flags.Saves.CityRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true; 
					} 
					break;
				}
				case "Cloudworld":
				{
					if (arr[(int)Flags.Saves.VisitedCloudWorld]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://bt4ij5ish5sf2");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[(int)Flags.Saves.CloudWorldEmerod]) 
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}
					if (arr[(int)Flags.Saves.CloudWorldRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true;
					}  
					break;
				}
				case "Tower":
				{
					if (arr[(int)Flags.Saves.VisitedTower])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://bflrveloi6c6q");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[(int)Flags.Saves.TowerKey])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[(int)Flags.Saves.TowerRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true;
					}  
					break;
				}
				case "MilCamp":
				{
					if (arr[(int)Flags.Saves.VisitedMilCamp])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://dnyjtlm7kl87h");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[(int)Flags.Saves.MilCampEmerod])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}
					if (arr[(int)Flags.Saves.MilCampRoom]) 
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true;
					} 
					break;
				}
				case "Cave":
				{
					if (arr[(int)Flags.Saves.VisitedCave])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://00ttlddmsig2");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[(int)Flags.Saves.CaveKey])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}
					if (arr[(int)Flags.Saves.CaveRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true; 
					} 
					break;
				}
				case "Dressup":
				{
					if (arr[(int)Flags.Saves.VisitedDressup]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://detm0tcug81dx");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[(int)Flags.Saves.DressupEmerod])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}
					if (arr[(int)Flags.Saves.DressupRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true; 
					}
					break;
				}
				case "Oceantemple":
				{
					if (arr[(int)Flags.Saves.VisitedOceanTemple])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://bvah2iad737he");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[(int)Flags.Saves.OceanTempleEmerod]) 
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}  
					if (arr[(int)Flags.Saves.OceanTempleRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true;
					}
					break;
				}
				case "InteriorB":
				{
					if (arr[(int)Flags.Saves.VisitedInteriorLobbyB])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://brklrhi41s06w");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[(int)Flags.Saves.InteriorLobbyBKey]) 
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[(int)Flags.Saves.InteriorLobbyBRoom]) 
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true;
					}
					break;
				}
				case "Flowerworld":
				{
					if (arr[(int)Flags.Saves.VisitedFlowerworld])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://c05v1qjcfm04f");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[(int)Flags.Saves.FlowerworldEmerod])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}
					if (arr[(int)Flags.Saves.FlowerworldRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true;
					}  
					break;
				}
				case "KittenGraveyard":
				{
					if (arr[(int)Flags.Saves.VisitedKittenGraveyard])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://1qd0e0hyouy6");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[(int)Flags.Saves.KittenGraveyardKey])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[(int)Flags.Saves.KittenGraveyardRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true;
					}
					break;
				}
				case "Musuem":
				{
					if (arr[(int)Flags.Saves.VisitedMusuem])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://d3halh7spctg0");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[(int)Flags.Saves.MusuemEmerod])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[(int)Flags.Saves.MusuemRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2) 
					{
						(c[2] as TextureRect).Visible = true; 
					}
					break;
				}
				case "Swamp":
				{
					if (arr[(int)Flags.Saves.VisitedSwamp])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://cqcx8wypd64pm");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[(int)Flags.Saves.SwampKey])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}
					if (arr[(int)Flags.Saves.SwampRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true;
					}
					break;
				}
				case "Island":
				{
					//This is out of order because I aparently forgot to create its flags.
					if (arr[(int)Flags.Saves.VisitedIsland])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://d3halh7spctg0");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[(int)Flags.Saves.IslandEmerod])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[(int)Flags.Saves.IslandRoom])
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true;
					} 
					break;
				}
				// This tile's visit and collectable flags use the SKWorld names. TilePressed has
				// no case for this tile name, so clicking it leaves dest empty and nothing loads.
				case "AlvetixWorld":
				{
					if (arr[(int)Flags.Saves.VisitedSKWorld])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://bx5cojni1mnej");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[(int)Flags.Saves.SKWorldEmerod])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[(int)Flags.Saves.SKWorldRoom]) 
					{
						(c[1] as TextureRect).Visible = true;
						x += 1;
					} 
					if (x == 2)
					{
						(c[2] as TextureRect).Visible = true;
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Only hides the panel; it does not change the pause state or GameManager.hascontrol, unlike
	/// the tile path below.
	/// </summary>
	void _on_back_pressed()
	{
		Visible = false;
	}
	
	/// <summary>
	/// Called for every GUI input event on a tile, mouse motion included, with the tile's node name
	/// captured when _Ready wired it up.
	/// </summary>
	private void TilePressed(InputEvent e, string name) 
	{
		//Check if we are in an interior to avoid weirdness in the forest.
		if (GetTree().CurrentScene.Name != "Interior") 
		{
			return;
		}
		
		
		// The Load node is looked up only after the scene check passes, so events in other scenes
		// never touch it.
		var change = GetNode<Load>("/root/Load");
		
		// Only left mouse button events get past this point; right clicks, wheel and motion events
		// return without doing anything.
		if (e is InputEventMouseButton && (e as InputEventMouseButton).ButtonIndex == MouseButton.Left)
		{
			// The empty string is the "no destination" sentinel; every path that does not assign a
			// scene uid leaves it empty, and the guard below then skips loading.
			var dest = "";
			switch (name) 
			{
				// Outdoors is the one destination with no flag gate, so it can always be chosen
				// from the interior.
				case "Outdoors":
				{
					dest = "uid://lexjdqsnnm7u";
					break;
				}
				case "Interior":
				{
					// Each gated case breaks out early while its Visited flag is false, which
					// leaves dest empty, so an area the player has not reached cannot be loaded
					// from the panel.
					if (!Flags.array[(int)Flags.Saves.EnteredCastle]) { break; }
					dest = "uid://bk7iuqc8xpmw1";
					break;
				}
				case "Dressup":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedDressup]) { break; }
					dest = "uid://dhj4qwj40eyvc";
					break;
				}
				case "Chess":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedChess]) { break; }
					dest = "uid://c35j64so5fyxb";
					break;
				}
				case "Factory":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedFactory]) { break; }
					dest = "uid://dbhslar8hcskg";
					break;
				}
				case "Ctf":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedCtf]) { break; }
					dest = "uid://bo7k4y3eji1hn";
					break;
				}
				case "BrisaNia":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedSL]) { break; }
					dest = "uid://bw6akduwmt1ot";
					break;
				}
				case "HolidayTown":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedHolidayTown]) { break; }
					dest = "uid://6sb5oa7c0yei";
					break;
				}
				case "City":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedCity]) { break; }
					dest = "uid://bx523xxf1q4n3";
					break;
				}
				case "InteriorB":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedInteriorLobbyB]) { break; }
					dest = "uid://crox1k15wn5fo";
					break;
				}
				case "Tower":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedTower]) { break; }
					dest = "uid://coyusr4ao1pwk";
					break;
				}
				case "Cloudworld":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedCloudWorld]) { break; }
					dest = "uid://20myhhsnyh0y";
					break;
				}
				case "MilCamp":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedMilCamp]) { break; }
					dest = "uid://dbsupijocdd78";
					break;
				}
				case "Cave":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedCave]) { break; }
					dest = "uid://bberorsu5hh2w";
					break;
				}
				case "Oceantemple":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedOceanTemple]) { break; }
					dest = "uid://b77fmdvexy4he";
					break;
				}
				case "KittenGraveyard":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedKittenGraveyard]) { break; }
					dest = "uid://cw7yqgoe16w5o";
					break;
				}
				case "Swamp":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedSwamp]) { break; }
					dest = "uid://cf2161kl43edt";
					break;
				}
				case "Musuem":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedMusuem]) { break; }
					dest = "uid://otn2fns2ym1s";
					break;
				}
				case "Flowerworld":
				{
					if (!Flags.array[(int)Flags.Saves.VisitedFlowerworld]) { break; }
					dest = "uid://c0yjmfy2a35xt";
					break;
				}
				case "Island":
				{
					// Written with the flag test inverted compared with the other cases, but the
					// result is the same: dest is set only when VisitedIsland is true.
					if (Flags.array[(int)Flags.Saves.VisitedIsland]) 
					{ 
						dest = "uid://ujllomv157tq";
						break;
					}
					break;
				}
		}
		
		//We should always currently have a non null string.
		if (dest != "") 
		{
			// SceneTree.Paused belongs to the tree and carries over scene changes, so it is
			// cleared before LoadScene so that the new scene does not start paused.
			GetTree().Paused = false;
			Visible = false;
			// Gives input back to the game through the shared GameManager flag before the scene
			// change; the panel itself is hidden on the line above.
			GameManager.hascontrol = true;
			// dest is one of the scene uids assigned in the switch above, and the second argument
			// is passed to LoadScene as true on every call from this panel.
			change.LoadScene(dest, true);
		}
		}
	}
}
