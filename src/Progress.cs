using Godot;
using System;
using System.Collections.Generic;

// Stats Tracking
public partial class Progress : NinePatchRect
{
	[Export] GridContainer g;
	List<TextureRect> tiles = [];
	public override void _Ready()
	{
		// Every grid child is treated as a TextureRect tile, and tiles keeps the grid's child order.
		// Each handler is given the tile's node name, and TilePressed switches on that name, so
		// renaming a tile in the scene changes which destination it maps to.
		foreach (var c in g.GetChildren()) 
		{
			tiles.Add(c as TextureRect); 
			(c as Control).GuiInput += (e) => TilePressed(e, c.Name); 
		}  
	}

	/// <summary>
	/// This fires when the panel is hidden as well as when it is shown, so the marks are recomputed
	/// on both.
	/// </summary>
	void _on_visibility_changed()
	{
		updateTex();
	}
	
	/// <summary>
	/// Each tile case reads an unlock flag that swaps in the tile's artwork, then two flags for the
	/// first two child marks. The third child is shown only when both marks are earned. Marks are
	/// only ever set visible here and never hidden, so a mark stays shown until the node is
	/// rebuilt.
	/// </summary>
	void updateTex()
	{
		for (int i = 0; i < tiles.Count; i++)
		{
			TextureRect tmp = tiles[i];
			string nme = tmp.Name;
			// The cases index up to 71, so the flag array must hold at least 72 entries, or an
			// IndexOutOfRangeException is thrown.
			var arr = Flags.array!;
			switch (nme) 
			{
				// If the number of children == 3 that means its completely done
				case "Outdoors":
				{
					// x counts earned marks for this tile. With arr[16] true and arr[17] false, x
					// ends at 1 and the third mark stays hidden.
					int x = 0;
					// The child order matters. Index 0 and 1 are the single marks and index 2 is
					// the combined mark, so every tile needs at least three TextureRect children.
					var c = tmp.GetChildren();
					if (arr[16]) {
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}	
					if (arr[17])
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
				case "Interior":
				{
					// Without the unlock flag, the tile keeps whatever texture the scene gave it.
					if (arr[2]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://b13drnpt3v8o1");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[18])
					{	
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[19])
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
					if (arr[3]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://d4f6q4qcbjwtt");
					}
					var c = tmp.GetChildren();
					int x = 0;
					// Here the first mark follows arr[5] and the second follows arr[4], the
					// reverse of the numeric order the other tiles use.
					if (arr[5])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[4])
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
					if (arr[6]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://dx2bfw3lyg3d8");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[7])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}	
					if (arr[8])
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
					if (arr[9]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://olpfxwy2863v");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[10]) 
					{	
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[11])  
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
					if (arr[12]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://cye075qcfk3fu");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[13])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[14]) 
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
					// The unlock flag 24 comes after the mark flags 22 and 23 for this tile.
					if (arr[24]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://hrt6m1ym11un");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[22])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[23])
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
					if (arr[30])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://bmjtj6v3mvosq");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[31]) 
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[32])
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
					if (arr[33]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://bt4ij5ish5sf2");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[34]) 
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}
					if (arr[35])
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
					if (arr[36])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://bflrveloi6c6q");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[37])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[38])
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
					if (arr[39])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://dnyjtlm7kl87h");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[40])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}
					if (arr[41]) 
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
					if (arr[42])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://00ttlddmsig2");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[43])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}
					if (arr[44])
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
					if (arr[48]) 
					{
						tmp.Texture = GD.Load<Texture2D>("uid://detm0tcug81dx");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[49])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}
					if (arr[50])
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
					if (arr[45])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://bvah2iad737he");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[46]) 
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}  
					if (arr[47])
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
					if (arr[27])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://brklrhi41s06w");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[28]) 
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[29]) 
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
					if (arr[54])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://c05v1qjcfm04f");
					}
					int x = 0;
					var c = tmp.GetChildren();
					if (arr[55])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}
					if (arr[56])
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
					if (arr[57])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://1qd0e0hyouy6");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[58])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[59])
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
					if (arr[60])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://d3halh7spctg0");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[61])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[62])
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
					if (arr[63])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://cqcx8wypd64pm");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[64])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					}
					if (arr[65])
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
					if (arr[66])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://d3halh7spctg0");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[67])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[68])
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
				case "AlvetixWorld":
				{
					if (arr[69])
					{
						tmp.Texture = GD.Load<Texture2D>("uid://bx5cojni1mnej");
					}
					var c = tmp.GetChildren();
					int x = 0;
					if (arr[70])
					{
						(c[0] as TextureRect).Visible = true;
						x += 1;
					} 
					if (arr[71]) 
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

	void _on_back_pressed()
	{
		Visible = false;
	}
	
	/// <summary>
	/// This runs for every GUI input on a tile, including mouse motion, so the scene check runs
	/// before the event type is tested.
	/// </summary>
	private void TilePressed(InputEvent e, string name) 
	{
		//Check if we are in an interior to avoid weirdness in the forest.
		if (GetTree().CurrentScene.Name != "Interior") 
		{
			return;
		}
		
		
		// Load is expected as a node at /root/Load, and the path must match it.
		var change = GetNode<Load>("/root/Load");
		
		// Only left-button mouse events go on. Keyboard, touch and other buttons fall through with
		// nothing done.
		if (e is InputEventMouseButton && (e as InputEventMouseButton).ButtonIndex == MouseButton.Left)
		{
			// An empty dest means no travel. This happens when the tile is locked or its name
			// matches no case below.
			var dest = "";
			switch (name) 
			{
				case "Outdoors":
				{
					// The Outdoors destination has no flag check, so it can always be reached.
					dest = "uid://lexjdqsnnm7u";
					break;
				}
				case "Interior":
				{
					// Each destination is gated on the same flag that swaps in that tile's artwork
					// in updateTex, so only tiles showing their unlocked artwork lead anywhere.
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
					// The break inside the if leaves the switch at the same point as the outer
					// break, so both paths end the case.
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
			// The order matters. The tree is unpaused and the panel hidden before LoadScene, so
			// the next scene does not start paused under a visible progress screen, and control
			// goes back to the player first.
			GetTree().Paused = false;
			Visible = false;
			GameManager.hascontrol = true;
			change.LoadScene(dest, true);
		}
		}
	}
}
