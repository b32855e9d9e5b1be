/*
 * Adds two slanted-roof towers with edge beams and a low platform to the mesh builder, forming a
 * fixed circuit backdrop.
 */
using PelveRen.Arcade.Games.SkyRings;
using Color = Microsoft.Xna.Framework.Color;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
    static void SkylineBackdrop(MeshBuilder m)
    {
        var c = new Color(170, 188, 205);
        var accent = new Color(215, 220, 228);
        // Each pair gives one tower's x offset and its roof height.
        foreach (var (offX, top) in new[] { (-30f, 285f), (30f, 245f) })
        {
            var centre = new Vector3(offX, 0, -25);
            var frontLeft = centre + new Vector3(-20, 0, 12);
            var frontRight = centre + new Vector3(20, 0, 12);
            var hub = centre + new Vector3(0, 0, -22);
            // Hub is passed twice, so the block has three distinct base corners and three distinct
            // top corners; with top 285 the roof sits at 255 left, 285 right and 270 hub.
            m.Block(new[] { frontLeft, frontRight, hub, hub, frontLeft + new Vector3(0, top - 30, 0), frontRight + new Vector3(0, top, 0),
                hub + new Vector3(0, top - 15, 0), hub + new Vector3(0, top - 15, 0) }, c);
            Props.Beam(m, frontLeft, frontLeft + new Vector3(0, top - 30, 0), 0.8f, accent);
            Props.Beam(m, frontRight, frontRight + new Vector3(0, top, 0), 0.8f, accent);
            // Spire extends the right edge upward, reaching 305 for the first tower.
            Props.Beam(m, frontRight + new Vector3(0, top, 0), frontRight + new Vector3(0, top + 20, 0), 0.6f, accent);
        }
        // Platform spans 100 wide and 12 high.
        m.Box(new Vector3(-50, 0, -40), new Vector3(50, 12, 0), new Color(200, 195, 185));
    }
}
