/*
 * Builds three cached static scenery meshes with MeshBuilder: an elliptical double colonnade
 * around a piazza with an obelisk and two fountains, twelve statues on pedestals set in two rows,
 * and a terraced stair that rises to a twin-towered church between two blocks. Each property runs
 * its builder through Make only while its backing field is null, then keeps the list in that
 * field. The builders share local helpers, color fields and the Obelisk mesh from the rest of the
 * partial class. Fixed Random seeds make the people and props come out identically on every build.
 */
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;
using static System.MathF;

namespace PelveRen.Arcade.Games.OpenRoad;

public static partial class Circuits
{
  /// <summary>
  /// The builder runs only while _romeColonnade is null; after that the cached list is returned.
  /// All geometry is placed relative to the ellipse centre at, so moving it moves the whole piazza.
  /// </summary>
  static List<VertexPositionColorNormal> RomeColonnade => _romeColonnade ??= Make((MeshBuilder m) =>
  {
    Color stone = new Color(226, 218, 200), shade = new Color(196, 190, 180);
    var at = new Vector3(0, 0, -42);
    // The 56 by 28 shaded flat at the centre is the piazza floor. The quad below it widens from 60
    // to 104 units between z -66 and -90, paving the opening toward the straight arms.
    NyFlat(m, at + new Vector3(0, 0.07f, 0), 56, 28, shade, 24);
    m.Quad(new Vector3(-30, 0.07f, -66), new Vector3(30, 0.07f, -66), new Vector3(52, 0.07f, -90), new Vector3(-52, 0.07f, -90), shade, Vector3.UnitY);
    foreach (float side in new[]{ -1f, 1f })
    {
      // Each arm sweeps 124 degrees: the left one from 118 to 242 degrees and the right one from
      // -62 to 62. The two gaps between the arms lie around 90 and 270 degrees.
      float from = MathHelper.ToRadians(side < 0 ? 118 : -62), end = MathHelper.ToRadians(side < 0 ? 242 : 62);
      const int seg = 12;
      // Gives a point on the ellipse grown outward by r, with radii 49.4 + r across and 22.32 + r
      // in depth, at height y. The colonnade's depth r runs from 0 to about 8.
      Vector3 P(float a, float r, float y) => at + new Vector3(Cos(a) * (52 * 0.95f + r), y, Sin(a) * (24 * 0.93f + r));
      for (int i = 0; i < seg; i++)
      {
        float a0 = MathHelper.Lerp(from, end, i / (float)seg), a1 = MathHelper.Lerp(from, end, (i + 1f) / seg);
        // The entablature rests on the columns at 15.5 and reaches 18.6. Its top face runs from r
        // -0.4 to 7.9, so it overhangs both rows of columns slightly.
        m.Block(new[]
        {
          P(a0, 0, 15.5f), P(a1, 0, 15.5f), P(a1, 7.5f, 15.5f), P(a0, 7.5f, 15.5f),
          P(a0, -0.4f, 18.6f), P(a1, -0.4f, 18.6f), P(a1, 7.9f, 18.6f), P(a0, 7.9f, 18.6f)
        }, stone);
        // A low strip one unit deep and 1.2 high on the inner edge, set on top of the entablature.
        m.Block(new[]
        {
          P(a0, 0, 18.6f), P(a1, 0, 18.6f), P(a1, 1, 18.6f), P(a0, 1, 18.6f),
          P(a0, 0, 19.8f), P(a1, 0, 19.8f), P(a1, 1, 19.8f), P(a0, 1, 19.8f)
        }, stone);
        // Two columns per segment, at its start angle and at its midpoint, in an inner row at r
        // 0.8 and an outer row at r 6.7. That gives 12 × 2 × 2 = 48 columns per arm before the end
        // pair.
        foreach (float a in new[]{ a0, (a0 + a1) / 2 })
          foreach (float r in new[]{ 0.8f, 6.7f })
          {
            Props.Cylinder(m, P(a, r, 0), 0.75f, 15.5f, stone, 6, 0.68f);
            // Only inner-row columns get the 1.8-wide square block just under the entablature.
            if (r < 1)
              m.Box(P(a, r, 14.7f) - new Vector3(0.9f, 0, 0.9f), P(a, r, 15.5f) + new Vector3(0.9f, 0, 0.9f), stone);
          }
        // One Marble figure stands on the parapet at each segment start. Its seed differs per
        // segment and per side, for example i = 3 gives 20 on the left and 22 on the right.
        m.Blob(P(a0, 0.5f, 21), new Vector3(0.45f, 1.2f, 0.45f), Marble, i * 7 + (int)side);
      }
      // The loop places columns only at a0 and the midpoint, so the arm's end needs its own pair.
      foreach (float r in new[]{ 0.8f, 6.7f })
        Props.Cylinder(m, P(end, r, 0), 0.75f, 15.5f, stone, 6, 0.68f);
      // The straight arm starts at the arc end that lies on the -z side: 242 degrees on the left
      // and -62 degrees on the right. Both have a negative sine, and r 3.75 puts that start
      // mid-depth.
      var from2 = P(side < 0 ? end : from, 3.75f, 0);
      var to = new Vector3(54 * side, 0, -90);
      // Crossing the horizontal run with UnitY gives a horizontal perpendicular. Scaling it by 4
      // makes the block 8 wide, and 18.6 tall to match the entablature top.
      var n = Vector3.Normalize(Vector3.Cross(to - from2, Vector3.UnitY)) * 4;
      m.Block(new[]{ from2 - n, to - n, to + n, from2 + n, from2 - n + new Vector3(0,18.6f,0), to - n + new Vector3(0,18.6f,0), to + n + new Vector3(0,18.6f,0), from2 + n + new Vector3(0,18.6f,0) }, stone);
    }
    // The obelisk sits on the ellipse centre, scaled by 1.3.
    Props.Append(m, Obelisk, Matrix.CreateScale(1.3f) * Matrix.CreateTranslation(at));
    foreach (float side in new[]{ -1f, 1f })
    {
      // The fountains stand 24 units either side of the centre. Each is stacked upward: a basin
      // with water just under its rim at 0.75, then a stem, bowl, upper stem, top bowl, and a pale
      // blob at 6.9.
      var at2 = at + new Vector3(24 * side, 0, 0);
      Props.Cylinder(m, at2, 4.4f, 0.8f, stone, 14);
      NyFlat(m, at2 + new Vector3(0, 0.75f, 0), 4.1f, 4.1f, RomeWater, 14);
      Props.Cylinder(m, at2, 0.7f, 3.4f, stone, 8);
      Props.Cylinder(m, at2 + new Vector3(0, 3.4f, 0), 0.5f, 0.8f, stone, 10, 2.4f);
      Props.Cylinder(m, at2 + new Vector3(0, 4.2f, 0), 0.4f, 1.6f, stone, 8);
      Props.Cylinder(m, at2 + new Vector3(0, 5.8f, 0), 0.3f, 0.6f, stone, 10, 1.4f);
      m.Blob(at2 + new Vector3(0, 6.9f, 0), new Vector3(0.7f, 1, 0.7f), new Color(225, 240, 245), 5 + (int)side);
    }
    // With seed 21, the ten people land at the same spots on every build. k in [0.2, 0.9) keeps
    // them inside the 48 by 22 ellipse, which lies well within the colonnade's inner face.
    var rng2 = new Random(21);
    for (int i = 0; i < 10; i++)
    {
      float a = (float)rng2.NextDouble() * MathHelper.TwoPi, k = 0.2f + 0.7f * (float)rng2.NextDouble();
      NyPerson(m, at + new Vector3(Cos(a) * 48 * k, 0.07f, Sin(a) * 22 * k), (float)rng2.NextDouble() * 6.3f, rng2.Next(100));
    }
  });
  /// <summary>
  /// Twelve statues: six z offsets, each with one statue at x -4.6 and one at x 4.6. Only the pair
  /// at wz -72 is taller and takes the other pose.
  /// </summary>
  static List<VertexPositionColorNormal> RomeAngels => _romeAngels ??= Make((MeshBuilder m) =>
  {
    Color statue = new Color(240, 236, 228), pedestal = new Color(212, 200, 176);
    int salt = 0;
    foreach (float wz in new[] { -72f, -56f, -28f, 0f, 28f, 56f })
      foreach (float side in new[]{ -1f, 1f })
      {
        // The base height is read from RomeDeck at x 4150 and z 4150 + wz. The geometry itself is
        // emitted at local x and wz.
        float x = side * 4.6f, y = RomeDeck(4150, 0, 4150 + wz);
        bool center = wz < -60;
        float ht = center ? 4.2f : 3.2f;
        // The pedestal reaches 1.5 below the sampled height and 2.4 above it, and the statue
        // starts on its top.
        m.Box(new Vector3(x - 0.65f, y - 1.5f, wz - 0.65f), new Vector3(x + 0.65f, y + 2.4f, wz + 0.65f), pedestal);
        y += 2.4f;
        // Every statue offset is multiplied by ss, which is 4.2/3.2 ≈ 1.31 for the centre pair and
        // 1 for the rest.
        float ss = ht / 3.2f;
        m.Block(new[]{ new Vector3(x - 0.45f * ss, y, wz - 0.45f * ss), new Vector3(x + 0.45f * ss, y, wz - 0.45f * ss), new Vector3(x + 0.45f * ss, y, wz + 0.45f * ss), new Vector3(x - 0.45f * ss, y, wz + 0.45f * ss),
          new Vector3(x - 0.3f * ss, y + ht * 0.5f, wz - 0.3f * ss), new Vector3(x + 0.3f * ss, y + ht * 0.5f, wz - 0.3f * ss), new Vector3(x + 0.3f * ss, y + ht * 0.5f, wz + 0.3f * ss), new Vector3(x - 0.3f * ss, y + ht * 0.5f, wz + 0.3f * ss) }, statue);
        m.Block(new[]{ new Vector3(x - 0.22f * ss, y + ht * 0.5f, wz - 0.3f * ss), new Vector3(x + 0.22f * ss, y + ht * 0.5f, wz - 0.3f * ss), new Vector3(x + 0.22f * ss, y + ht * 0.5f, wz + 0.3f * ss), new Vector3(x - 0.22f * ss, y + ht * 0.5f, wz + 0.3f * ss),
          new Vector3(x - 0.2f * ss, y + ht * 0.8f, wz - 0.4f * ss), new Vector3(x + 0.2f * ss, y + ht * 0.8f, wz - 0.4f * ss), new Vector3(x + 0.2f * ss, y + ht * 0.8f, wz + 0.4f * ss), new Vector3(x - 0.2f * ss, y + ht * 0.8f, wz + 0.4f * ss) }, statue);
        // salt is the head blob's seed and is also reused below to vary the held object.
        m.Blob(new Vector3(x, y + ht * 0.88f, wz), new Vector3(0.2f, 0.25f, 0.2f) * ss, statue, salt);
        if (center)
        {
          bool left = side < 0f;
          // Subtracting side puts the hand toward x = 0. For side -1, x -4.6 gives a hand at
          // -4.05.
          var hand = new Vector3(x - side * 0.55f, y + ht * 0.5f, wz + 0.35f);
          Props.Beam(m, new Vector3(x - side * 0.15f, y + ht * 0.77f, wz + 0.35f), hand, 0.22f, statue);
          if (left)
          {
            // The left centre statue holds two gold beams: an upright one 0.9 tall and a crossbar
            // 0.6 up it.
            Props.Beam(m, hand, hand + new Vector3(0, 0.9f, 0.2f), 0.12f, new Color(215, 180, 85));
            Props.Beam(m, hand + new Vector3(0, 0.6f, 0.15f), hand + new Vector3(0, 0.6f, 0.45f), 0.12f, new Color(215, 180, 85));
          }
          else Props.Beam(m, hand + new Vector3(0, 0.3f, 0), hand - new Vector3(0, 1.8f, -0.3f), 0.14f, new Color(200, 200, 205));
          m.Box(new Vector3(x - side * 0.1f - 0.3f, y + ht * 0.55f, wz - 0.75f), new Vector3(x - side * 0.1f + 0.3f, y + ht * 0.7f, wz - 0.35f), statue);
        }
        else
        {
          // One triangle on each z side of the body reaches outward by side and up to 1.12 × ht.
          // Its normal leans outward from the centreline.
          foreach (float s2 in new[]{ -1f, 1f })
            m.Triangle(new Vector3(x + side * 0.2f, y + ht * 0.72f, wz + s2 * 0.15f), new Vector3(x + side * 0.75f, y + ht * 1.12f, wz + s2 * 1.15f), new Vector3(x + side * 0.55f, y + ht * 0.3f, wz + s2 * 0.85f), statue, new Vector3(-side, 0.3f, 0));
          var hand = new Vector3(x - side * 0.55f, y + ht * 0.6f, wz + 0.2f);
          Props.Beam(m, new Vector3(x - side * 0.2f, y + ht * 0.62f, wz), hand, 0.12f, statue);
          // salt cycles 0 to 11 across all statues, and the centre pair uses salt 0 and 1. Salt 2
          // gets a thin rod 1.8 long, salt 3 gets the same rod plus a crossbar, and salt 4 gets a
          // short thick one.
          Props.Beam(m, hand - new Vector3(0, 0.8f, 0), hand + new Vector3(0, salt % 3 == 1 ? 0.4f : 1f, 0), salt % 3 == 1 ? 0.3f : 0.09f, statue);
          if (salt % 3 == 0)
            Props.Beam(m, hand + new Vector3(0, 0.55f, -0.35f), hand + new Vector3(0, 0.55f, 0.35f), 0.09f, statue);
        }
        salt++;
      }
  });
  static List<VertexPositionColorNormal> RomeSpanishSteps => _romeSpanishSteps ??= Make((MeshBuilder m) =>
  {
    Color stone = new Color(232, 222, 200), shade = Color.Lerp(stone, Color.Black, 0.1f), azalea = new Color(232, 96, 150);
    // rng3 is used only for the six people at the end. Flight and Balustrade draw no random
    // numbers.
    var rng3 = new Random(15);
    // Each of the n slabs spans the whole footprint and is rise/n thick, starting at y0 + i/n ×
    // rise. For the first flight that is 12 slabs of 0.4 up to 4.8.
    void Flight(float x0, float x1, float z0, float z1, float y0, float y1, int n)
    {
      float rise = y1 - y0;
      for (int i = 0; i < n; i++)
      {
        float t = i / (float)n;
        float hh = rise / n;
        var hc = i % 2 == 0 ? new Color(232, 199, 142) : new Color(242, 62, 140);
        // Raised flights get a shade filler from y0 up to the slab. At i = 0 it has zero height.
        if (y0 > 0) m.Box(new Vector3(x0, y0, z0), new Vector3(x1, y0 + t * (y1 - y0), z1), shade);
        m.Box(new Vector3(x0, y0 + t * (y1 - y0), z0), new Vector3(x1, y0 + t * (y1 - y0) + hh, z1), stone);
        // Two slabs in three get a colored top quad, alternating warm and pink with i. It sits
        // 0.02 above the slab so the two surfaces do not z-fight.
        if (i % 3 != 0) m.Quad(new Vector3(x0, y0 + t * (y1 - y0) + hh + 0.02f, z0), new Vector3(x1, y0 + t * (y1 - y0) + hh + 0.02f, z0), new Vector3(x1, y0 + t * (y1 - y0) + hh + 0.02f, z1), new Vector3(x0, y0 + t * (y1 - y0) + hh + 0.02f, z1), hc, Vector3.UnitY);
        if (y0 > 0) m.Blob(new Vector3((x0 + x1) / 2, y0 + t * (y1 - y0) + hh + 0.25f, (z0 + z1) / 2), new Vector3(0.9f, 0.2f, 0.55f), azalea, i * 61);
      }
    }
    // Posts step 1.4 from x0 while x is still at or below x1, so -13 to -9 gets posts at -13,
    // -11.6 and -10.2. The rail always spans the full x0 to x1.
    void Balustrade(float x0, float x1, float z, float y)
    {
      for (float x = x0; x <= x1; x += 1.4f)
        m.Box(new Vector3(x - 0.22f, y, z - 0.22f), new Vector3(x + 0.22f, y + 0.9f, z + 0.22f), stone);
      m.Box(new Vector3(x0, y + 0.9f, z - 0.3f), new Vector3(x1, y + 1.1f, z + 0.3f), shade);
    }
    // The ground flight reaches 4.8 at z -12. A landing runs back to -17, side flights climb to
    // 8.4 by z -26, and a platform extends to -32.
    Flight(-12, 12, 0, -12, 0, 4.8f, 12);
    m.Box(new Vector3(-14, 0, -17), new Vector3(14, 4.8f, -12), stone);
    Balustrade(-13, -9, -12.4f, 4.8f);
    Balustrade(9, 13, -12.4f, 4.8f);
    Flight(-14, -5, -17, -26, 4.8f, 8.4f, 9);
    Flight(5, 14, -17, -26, 4.8f, 8.4f, 9);
    m.Box(new Vector3(-5, 0, -26), new Vector3(5, 8.4f, -17), shade, new Color(110, 140, 80));
    Balustrade(-4, 4, -17.6f, 8.4f);
    m.Box(new Vector3(-16, 0, -32), new Vector3(16, 8.4f, -26), stone);
    Balustrade(-15, -11, -26.4f, 8.4f);
    Balustrade(11, 15, -26.4f, 8.4f);
    // The last central flight climbs to the 13.2 terrace, which holds the obelisk at z -51.
    Flight(-10, 10, -32, -44, 8.4f, 13.2f, 12);
    m.Box(new Vector3(-18, 0, -60), new Vector3(18, 13.2f, -44), stone);
    Props.Append(m, Obelisk, Matrix.CreateScale(0.8f) * Matrix.CreateTranslation(0, 13.2f, -51));
    // Two short flights at x -11..-4 and 4..11 rise 2.4 to 15.6, the level where the church
    // columns and door start.
    foreach (float side in new[]{ -1f, 1f })
      Flight(side < 0 ? -11 : 4, side < 0 ? -4 : 11, -56, -60, 13.2f, 15.6f, 6);
    Color church = new Color(238, 230, 214);
    m.Box(new Vector3(-13, 0, -80), new Vector3(13, 31, -60), church);
    CityParts.Columns(m, -6, 6, -59.4f, 15.6f, 11, 4, 0.5f, church);
    m.Box(new Vector3(-7, 26.6f, -60.3f), new Vector3(7, 27.6f, -58.8f), church);
    Pediment(m, -7, 7, 27.6f, 3.4f, -60.3f, -58.8f, church);
    // The door is set at z -59.95, just in front of the church front at -60.
    CityParts.ArchOpening(m, -1.6f, 1.6f, 15.6f, 19.5f, -59.95f, new Color(90, 70, 55), false);
    foreach (float side in new[]{ -1f, 1f })
    {
      float cx = side * 10;
      // The towers at x ±10 rise to 38, past the 31 main block. Each has a cornice, a belfry
      // opening, a dome, and a spike above the dome.
      m.Box(new Vector3(cx - 3.2f, 0, -66), new Vector3(cx + 3.2f, 38, -59.8f), church);
      m.Box(new Vector3(cx - 3.5f, 31.5f, -66.3f), new Vector3(cx + 3.5f, 32.3f, -59.5f), shade);
      CityParts.ArchOpening(m, cx - 1.3f, cx + 1.3f, 32.8f, 35.6f, -59.75f, new Color(60, 55, 52), false);
      CityParts.Dome(m, new Vector3(cx, 38, -62.9f), 3.3f, 3.6f, RomeLead, 10, 3);
      Props.Beam(m, new Vector3(cx, 41.4f, -62.9f), new Vector3(cx, 43.4f, -62.9f), 0.15f, new Color(200, 170, 80));
      // A disc faces +Z at 28.5 on each tower, light on the left and dark blue on the right.
      NyDisc(m, new Vector3(cx, 28.5f, -59.75f), 1.1f, Vector3.UnitZ, side < 0 ? new Color(240, 236, 220) : new Color(60, 70, 110));
    }
    foreach (float side in new[]{ -1f, 1f })
    {
      // The left block spans x -32 to -16 and the right block 16 to 32. Both run from z -40 to 0
      // and stand 19 high.
      float ox = side < 0 ? -32 : 16, ox2 = side < 0 ? -16 : 32;
      m.Box(new Vector3(ox, 0, -40), new Vector3(ox2, 19, 0), side < 0 ? RomeOchre : new Color(226, 190, 140));
      Windows(m, ox + 1, ox2 - 1, 4f, 18f, 0.05f, 2.6f, 3.6f, 1.1f, 2.2f, new Color(60, 85, 60));
      // The shutters go on the wall facing x = 0, pushed 0.05 past it with a normal pointing
      // inward. There are 11 columns from z -38 and 4 rows from 4 to 14.8, 44 per block.
      float fx = side < 0 ? ox2 + 0.05f : ox - 0.05f;
      for (float wz = -38; wz < -2; wz += 3.4f)
        for (float wy = 4; wy < 17; wy += 3.6f)
          m.Quad(new Vector3(fx, wy, wz), new Vector3(fx, wy, wz + 1.1f), new Vector3(fx, wy + 2.2f, wz + 1.1f), new Vector3(fx, wy + 2.2f, wz), new Color(60, 85, 60), new Vector3(-side, 0, 0));
      CityParts.Roof(m, ox, ox2, -40, 0, 19, 2.4f, 0.5f, new Color(175, 85, 55), 0);
      m.Blob(new Vector3(side * 24, 10, -56), new Vector3(9, 8, 14), new Color(80, 120, 60), (int)side + 40);
    }
    Color flat = new Color(214, 204, 182);
    // The basin block flares from 8 by 4 at the ground to 10.4 by 5.2 at height 1.1. The water
    // flat lies 0.02 above its top.
    m.Block(new[]{ new Vector3(-4, 0, 9), new Vector3(4, 0, 9), new Vector3(4, 0, 5), new Vector3(-4, 0, 5), new Vector3(-5.2f, 1.1f, 9.6f), new Vector3(5.2f, 1.1f, 9.6f), new Vector3(5.2f, 1.1f, 4.4f), new Vector3(-5.2f, 1.1f, 4.4f) }, flat);
    NyFlat(m, new Vector3(0, 1.12f, 7), 4.4f, 2f, RomeWater, 12);
    m.Blob(new Vector3(0, 1.6f, 7), new Vector3(0.6f, 0.6f, 0.6f), flat, 3);
    // Six people are scattered over x -12..12 and z 1..13 in front of the first flight.
    for (int i = 0; i < 6; i++) NyPerson(m, new Vector3(-12 + (float)rng3.NextDouble() * 24, 0, 1 + (float)rng3.NextDouble() * 12), (float)rng3.NextDouble() * 6.3f, rng3.Next(100));
  });
}
