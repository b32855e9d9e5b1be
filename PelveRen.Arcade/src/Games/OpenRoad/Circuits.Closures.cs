using System;
using Microsoft.Xna.Framework;
using PelveRen.Arcade.Games.SkyRings;

namespace PelveRen.Arcade.Games.OpenRoad;

/// <summary>
/// What the landmark builders share with their helpers in Circuits.41 and .42: the values a
/// builder sets up once (a centre, a mesh and its colours) handed on by ref, so a helper reads
/// them as the builder left them.
/// </summary>
public static partial class Circuits
{
    struct jr { public Vector3 c; }
    struct js { public Vector3 c; }
    struct jt { public int k; }
    struct ju { public float s; }
    struct jv { public Vector3 p; }
    struct jx { public Vector3 c; }
    struct jy { public Vector3 c; }
    struct jz { public Vector3 c; }
    struct ka { public float beam; public bool dhow; }
    struct kb { public Matrix at; }
    struct kc { public MeshBuilder m; public Color stone, roof; }
    struct ke { public float zc; }
    struct kf { public MeshBuilder m; public Color glass; }
    struct kh { public Vector3 c; }
    struct ki { public Vector3 c; }
    struct kk { public MeshBuilder m; public FlagKind[] kinds; public int f; }
    struct kl { public MeshBuilder m; public Color lime, stripe; }
    struct kq { public MeshBuilder m; public Color stone, stripe; public float zc; }
    struct kr { public Vector3 c; }
    struct ks { public Vector3 d; }
    struct kt { public Vector3 c; }
    struct ku { public Matrix at; }
    struct kw { public Vector3 c; }
    struct kx { public MeshBuilder m; public Color stone, shade, azalea; public Random rng; }
    struct ky { public MeshBuilder m; public Color rock; }
    struct la { public Vector3 c; }
    struct lb { public Vector3 zc; }
    struct ld { public MeshBuilder m; public Color wall, wood; }
    struct lf { public Vector3 c; }
    struct lg { public Vector3 c; }
    struct lh { public Vector3 dir; }
    struct ll { public Vector3 o; }
    struct lm { public float z; }
    struct ln { public MeshBuilder m; public Random rng; public Color white, red; public Vector3 top; }
    struct lp { public Vector3 corner; }
    struct lq { public Vector3 at, f, r; }
    struct lr { public float[] arches; }
    struct ls { public MeshBuilder m; public Random rng; public Color[] cells; }

    /// <summary>A bridge's arch: its centre across and half its width.</summary>
    struct BridgeSpan { public float xc, half; }
    /// <summary>Where a small model stands; its parts are placed from it.</summary>
    struct Anchor { public Vector3 o; }
    /// <summary>The foot of a flared tower.</summary>
    struct VesselCore { public Vector3 c; }
    /// <summary>A lane of houses: the mesh and the lane's materials.</summary>
    struct LaneCtx { public MeshBuilder m; public Color brick, redBrick, stone, door, timber; }
}
