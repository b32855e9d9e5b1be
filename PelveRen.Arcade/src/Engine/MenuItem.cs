namespace PelveRen.Arcade.Engine;

/// <summary>
/// One row of an <see cref="OptionsMenu"/>: a label, the value shown beside it, and what
/// confirming (Activate) or left/right (Change, -1 or +1) does. A row built by
/// <see cref="Choice(string, Func{IReadOnlyList{string}}, Func{int}, Action{int}, bool, Func{string}?, string?, bool, Func{string}?, string?, bool)"/>
/// also carries its options, which <see cref="ChoiceOverlay"/> lists when the row is confirmed.
/// </summary>
public sealed record MenuItem(string Label)
{
    public Func<string>? Value { get; init; }
    public Action? Activate { get; init; }
    public Action<int>? Change { get; init; }
    /// <summary>The line the screens show under the menu while this row is selected.</summary>
    public string? Hint { get; init; }
    public Func<IReadOnlyList<string>>? Options { get; init; }
    public Func<int>? OptionIndex { get; init; }
    public Action<int>? PickOption { get; init; }

    public static MenuItem Choice(string label, IReadOnlyList<string> options, Func<int> index, Action<int> pick,
        bool wrap = false, Func<string>? value = null, string? hint = null,
        bool wraps = false, Func<string>? valueText = null, string? description = null, bool preview = false) =>
        Choice(label, () => options, index, pick, wrap, value, hint, wraps, valueText, description, preview);

    /// <summary>A row that picks one of <paramref name="options"/>: left/right step through them
    /// (round the ends when <paramref name="wrap"/>), confirming lists them all. The value shown is
    /// the picked option's name unless <paramref name="value"/> says otherwise. wraps, valueText and
    /// description are other callers' names for wrap, value and hint; preview asks for the picked
    /// option's own name as the value, which is what a row without a value shows anyway.</summary>
    public static MenuItem Choice(string label, Func<IReadOnlyList<string>> options, Func<int> index, Action<int> pick,
        bool wrap = false, Func<string>? value = null, string? hint = null,
        bool wraps = false, Func<string>? valueText = null, string? description = null, bool preview = false)
    {
        wrap |= wraps;
        value ??= valueText;
        // An index outside the list (an unknown setting) shows nothing rather than throwing.
        string Current()
        {
            var all = options();
            var at = index();
            return at >= 0 && at < all.Count ? all[at] : "";
        }
        return new MenuItem(label)
        {
            Value = value ?? Current,
            Change = d =>
            {
                var count = options().Count;
                if (count == 0) return;
                var at = index() + d;
                // Without wrap the ends hold: a step past either end picks nothing.
                at = wrap ? ((at % count) + count) % count : Math.Clamp(at, 0, count - 1);
                if (at != index()) pick(at);
            },
            Hint = hint ?? description,
            Options = options,
            OptionIndex = index,
            PickOption = pick,
        };
    }
}
