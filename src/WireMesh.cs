/*
 * On entering the tree, in the editor too, swaps the mesh for a copy that draws each surface's
 * vertex arrays as lines and keeps its material.
 */
using Godot;

[Tool]
public partial class WireMesh : MeshInstance3D
{
  public override void _EnterTree()
  {
    var surface_count = Mesh.GetSurfaceCount();
        var wire_mesh = new ArrayMesh();
        for (int i = 0; i < surface_count; i++) {
            var material = Mesh.SurfaceGetMaterial(i);
            if (material is BaseMaterial3D baseMaterial) {
                // Edits the shared material itself so lines show from both sides without lighting.
                baseMaterial.CullMode = BaseMaterial3D.CullModeEnum.Disabled;
                baseMaterial.ShadingMode = BaseMaterial3D.ShadingModeEnum.Unshaded;
            }

            var surface_arrays = Mesh.SurfaceGetArrays(i);
            wire_mesh.AddSurfaceFromArrays(Mesh.PrimitiveType.Lines, surface_arrays);
            // Surface index i stays aligned because exactly one surface is added per loop pass.
            wire_mesh.SurfaceSetMaterial(i, material);
        }
        Mesh = wire_mesh;
  }
}
