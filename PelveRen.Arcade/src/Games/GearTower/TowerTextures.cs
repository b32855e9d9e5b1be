/*
 * Builds one GPU texture per tower sprite from the pixel-art rows and shared palette in
 * TowerSprites, and releases them all together. It needs a live GraphicsDevice at construction,
 * and the textures then belong to this object and become unusable after Dispose.
 */
using Microsoft.Xna.Framework.Graphics;

namespace PelveRen.Arcade.Games.GearTower;

/// <summary>Tower sprite sheet.</summary>
public sealed class TowerTextures : IDisposable
{
    public Texture2D Walk1 { get; }
    public Texture2D Walk2 { get; }
    public Texture2D Jump { get; }
    public Texture2D Climb { get; }
    public Texture2D Tire { get; }
    public Texture2D Robot { get; }
    public Texture2D RobotThrow { get; }
    public Texture2D Trophy { get; }
    public Texture2D Heart { get; }
    public Texture2D Cone { get; }
    public Texture2D Crate { get; }
    public Texture2D Spark1 { get; }
    public Texture2D Spark2 { get; }
    public Texture2D Bottle { get; }

    public TowerTextures(GraphicsDevice device)
    {
        // Local helper so that every sprite uses the same device and colour table, and only the
        // row data differs.
        Texture2D make(string[] rows)
            => Engine.PixelArt.Create(device, rows, TowerSprites.Colors);

        Walk1 = make(TowerSprites.Walk1);
        Walk2 = make(TowerSprites.Walk2);
        Jump = make(TowerSprites.Jump);
        Climb = make(TowerSprites.Climb);
        Tire = make(TowerSprites.Tire);
        Robot = make(TowerSprites.Robot);
        RobotThrow = make(TowerSprites.RobotThrow);
        Trophy = make(TowerSprites.Trophy);
        Heart = make(TowerSprites.Heart);
        Cone = make(TowerSprites.Cone);
        Crate = make(TowerSprites.Crate);
        Spark1 = make(TowerSprites.Spark1);
        Spark2 = make(TowerSprites.Spark2);
        Bottle = make(TowerSprites.Bottle);
    }

    public void Dispose()
    {
        // Lists every property built in the constructor. A texture added above must also be added
        // here, or it is never disposed.
        foreach (var t in new[]
        {
            Walk1, Walk2, Jump, Climb, Tire, Robot, RobotThrow, Trophy,
            Heart, Cone, Crate, Spark1, Spark2, Bottle,
        })
            t.Dispose();
    }
}
