namespace PelveRen.Arcade.Engine;

/// <summary>A screen managed by a <see cref="ScreenStack"/>.</summary>
public abstract class Screen
{
    /// <summary>Set by <see cref="ScreenStack.Push"/> before <c>OnEnter</c> runs.</summary>
    protected ArcadeContext Ctx { get; private set; } = null!;

    /// <summary>
    /// Called by Push before OnEnter, so Ctx can be used in OnEnter but not in a constructor.
    /// </summary>
    internal void Attach(ArcadeContext context) => Ctx = context;

    /// <summary>True when this screen is drawn over the one beneath it. Screens below it are drawn but not updated.</summary>
    public virtual bool IsOverlay => false;

    /// <summary>
    /// Called only while this screen is on top of the stack.
    /// </summary>
    public abstract void Update(float dt);
    public abstract void Draw(Canvas canvas);

    /// <summary>True when this screen also draws at native resolution through <see cref="DrawHighRes"/>.</summary>
    public virtual bool HasHighResLayer => false;

    /// <summary>Called at native resolution after <see cref="Draw"/> returns.
    /// <paramref name="area"/> is the screen area inside any letterboxing.</summary>
    public virtual void DrawHighRes(
        Microsoft.Xna.Framework.Graphics.GraphicsDevice device,
        Microsoft.Xna.Framework.Rectangle area)
    {
    }

    /// <summary>Text layer in platform units.</summary>
    public virtual void DrawUi(UiCanvas ui) { }
    public virtual void OnEnter() { }
    /// <summary>
    /// Runs after the screen has already left the stack.
    /// </summary>
    public virtual void OnExit() { }
    public virtual void OnAppHidden() { }
}
