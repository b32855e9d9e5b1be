using System;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// What the landmark builders share with their helpers in Circuits.Helpers and
/// Circuits.AsiaPacificHelpers: the values a builder sets up once (a centre, a mesh and its
/// colours) handed on by ref, so a helper reads them as the builder left them.
/// </summary>
public static partial class Circuits
{
    struct SpiralCentre { public Vector3 c; }
    struct SwirlCentre { public Vector3 c; }
    struct SwirlStrand { public int k; }
    struct SwingSide { public float s; }
    struct SwingPivot { public Vector3 p; }
    struct DrumCentre { public Vector3 c; }
    struct TorusCentre { public Vector3 c; }
    struct HelixCentre { public Vector3 c; }
    struct HullShape { public float beam; public bool dhow; }
    struct HullFrame { public Matrix at; }
    struct HisarCtx { public MeshBuilder m; public Color stone, roof; }
    struct GherkinAxis { public float zc; }
    struct GlassCtx { public MeshBuilder m; public Color glass; }
    struct TowerBase { public Vector3 c; }
    struct NestCentre { public Vector3 c; }
    struct FlagCycle { public MeshBuilder m; public FlagKind[] kinds; public int f; }
    struct StripedBlockCtx { public MeshBuilder m; public Color lime, stripe; }
    struct StripedSlabCtx { public MeshBuilder m; public Color stone, stripe; public float zc; }
    struct ArcCentre { public Vector3 c; }
    struct DomeCentre { public Vector3 c; }
    struct StadiumRing { public Vector3 c; }
    struct ModelFrame { public Matrix at; }
    struct ShrunkOvalCentre { public Vector3 c; }
    struct TerraceCtx { public MeshBuilder m; public Color stone, shade, azalea; public Random rng; }
    struct PondCtx { public MeshBuilder m; public Color rock; }
    struct ArenaRing { public Vector3 c; }
    struct TwistedTowerBase { public Vector3 c; }
    struct HallCtx { public MeshBuilder m; public Color wall, wood; }
    struct CrownBase { public Vector3 c; }
    struct JetFoot { public Vector3 c; }
    struct JetDirection { public Vector3 dir; }
    struct FigureOrigin { public Vector3 o; }
    struct SagLine { public float z; }
    struct StallCtx { public MeshBuilder m; public Random rng; public Color white, red; public Vector3 top; }
    struct RopeCorner { public Vector3 corner; }
    struct StallFrame { public Vector3 at, f, r; }
    struct ArchRow { public float[] arches; }
    struct CellScatter { public MeshBuilder m; public Random rng; public Color[] cells; }

    /// <summary>A bridge's arch: its centre across and half its width.</summary>
    struct BridgeSpan { public float xc, half; }
    /// <summary>Where a small model stands; its parts are placed from it.</summary>
    struct Anchor { public Vector3 o; }
    /// <summary>The foot of a flared tower.</summary>
    struct VesselCore { public Vector3 c; }
    /// <summary>A lane of houses: the mesh and the lane's materials.</summary>
    struct LaneCtx { public MeshBuilder m; public Color brick, redBrick, stone, door, timber; }
}
