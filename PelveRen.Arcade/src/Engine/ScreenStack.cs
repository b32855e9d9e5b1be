namespace PelveRen.Arcade.Engine;

/// <summary>
/// A stack of screens. Only the top screen updates; the topmost screen that is not an overlay and every overlay above it are drawn.
/// </summary>
public sealed class ScreenStack
{
    private readonly ArcadeContext _context;
    private readonly List<Screen> _screens = [];

    public ScreenStack(ArcadeContext context) => _context = context;

    public Screen? Top => _screens.Count > 0 ? _screens[^1] : null;
    /// <remarks>The topmost screen that is not an overlay.</remarks>
    public Screen? Base => _screens.LastOrDefault(s => !s.IsOverlay);

    public void Push(Screen screen)
    {
        // Attached before it is added and entered. Because it is added before OnEnter, a push made
        // inside OnEnter lands above it.
        screen.Attach(_context);
        _screens.Add(screen);
        screen.OnEnter();
    }

    public void Pop()
    {
        if (Top is { } screen)
        {
            // Removed before OnExit, so during OnExit the stack's Top is the screen beneath.
            _screens.RemoveAt(_screens.Count - 1);
            screen.OnExit();
        }
    }

    /// <remarks>Pops every screen, then pushes <paramref name="screen"/>.</remarks>
    public void Reset(Screen screen)
    {
        while (_screens.Count > 0) Pop();
        // Each popped screen gets its own OnExit, topmost first, before the new one enters.
        Push(screen);
    }

    public void Replace(Screen screen)
    {
        // On an empty stack Pop does nothing, so this is a plain push.
        Pop();
        Push(screen);
    }

    public void Update(float dt) => Top?.Update(dt);

    public void Draw(Canvas canvas)
    {
        // Walks down past overlays but stops at index 0, so a stack of only overlays draws them
        // all. On an empty stack first is -1 and nothing is drawn.
        var first = _screens.Count - 1;
        while (first > 0 && _screens[first].IsOverlay) first--;
        for (int i = Math.Max(first, 0); i < _screens.Count; i++) _screens[i].Draw(canvas);
    }

    public void DrawUi(UiCanvas ui)
    {
        // Must pick the same first screen as Draw, so the text layer matches the pixel layer.
        var first = _screens.Count - 1;
        while (first > 0 && _screens[first].IsOverlay) first--;
        for (int i = Math.Max(first, 0); i < _screens.Count; i++) _screens[i].DrawUi(ui);
    }
}
