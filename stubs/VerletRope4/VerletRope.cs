// Stands in for the verlet-rope-4 addon's VerletRope (only Visible, which MeshInstance3D has, is used by CoasterNode).
using Godot;

namespace VerletRope4 { public partial class VerletRope : MeshInstance3D {} }
