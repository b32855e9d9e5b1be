/*
 * Lists the riders kept on this device, lets one be chosen to ride, and offers adding, bringing or
 * removing a rider. Build reads Ctx.Profiles afresh and rebuilds both the rider list and the menu,
 * and it runs again after every change of mode or removal. The riders fill the menu's first rows
 * in the same order, and DrawUi draws each avatar and flag against those rows by that shared
 * index. Removal needs two presses on the same rider: the first arms it in _removing, the second
 * removes it.
 */
using System.Linq;
using PelveRen.Arcade.Engine;
using PelveRen.Arcade.Games.OpenRoad;
using PelveRen.Arcade.Hud;
using PelveRen.Arcade.Online;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Menu;

/// <summary>Several riders, each with their own FTP, records, badges and settings, and a picture for each.</summary>
public sealed class ProfilesScreen : ModernScreen
{
    /// <summary>
    /// Each profile id paired with the PlayerProfile opened from it, in the same order as the
    /// menu's first rows.
    /// </summary>
    List<(string Id, PlayerProfile Profile)> _riders = new();
    OptionsMenu _menu;
    /// <summary>
    /// Remove mode hides the first rider and turns every rider row into a removal.
    /// </summary>
    bool _removeMode;
    /// <summary>
    /// Id of the rider pressed once in remove mode, waiting for the confirming press; null when
    /// none is armed.
    /// </summary>
    string _removing;

    public override void OnEnter() => Build();

    void Build()
    {
        var profiles = Ctx.Profiles;
        // In remove mode Profiles.First is left out of the list, so that rider can never be chosen
        // for removal.
        _riders = profiles.Ids.Where(id => !_removeMode || id != Profiles.First)
            .Select(id => (id, new PlayerProfile(profiles.Open(id)))).ToList();
        var again = Ctx.TouchFirst ? "TAP AGAIN TO REMOVE" : "PRESS AGAIN TO REMOVE";
        var items = _riders.Select(r => new MenuItem(r.Profile.HasName ? r.Profile.Name : "NEW RIDER") with
        {
            Value = () =>
            {
                // Only the armed rider shows the prompt; the other rows show nothing while a
                // removal is being chosen.
                if (_removeMode) return _removing == r.Id ? again : "";
                return r.Id == profiles.Active ? "RIDING" : $"FTP {r.Profile.Ftp} W";
            },
            Activate = () => { if (_removeMode) Remove(r.Id); else Pick(r.Id); },
            Hint = _removeMode ? "THEIR RECORDS, BADGES AND SETTINGS GO TOO (A BACKUP FIRST: THEIR PROFILE › BACKUP)" : null,
        }).ToList();
        if (_removeMode)
            items.Add(new MenuItem("CANCEL") { Activate = () => { _removeMode = false; _removing = null; Build(); } });
        else
        {
            items.Add(new MenuItem("ADD A RIDER") { Activate = Add, Hint = "A NEW PROFILE: NAME, COUNTRY, FTP, RECORDS AND BADGES OF THEIR OWN" });
            items.Add(new MenuItem("BRING A RIDER") { Activate = () => Ctx.Screens.Push(new BackupScreen()), Hint = "FROM ANOTHER DEVICE (WITH A CODE) OR A BACKUP FILE" });
            if (profiles.Several)
                items.Add(new MenuItem("REMOVE A RIDER") { Activate = () => { _removeMode = true; Build(); }, Hint = "A RIDER LEAVES THIS DEVICE. THE FIRST RIDER STAYS" });
        }
        // FindIndex gives -1 when the active rider is not listed, and Math.Max turns that into row
        // 0; remove mode always starts at the top.
        var at = _removeMode ? 0 : Math.Max(0, _riders.FindIndex(r => r.Id == profiles.Active));
        _menu = new OptionsMenu(items) { Selected = at, RowHeight = 18 };
    }

    void Pick(string id)
    {
        if (id != Ctx.Profiles.Active)
            Ctx.SwitchProfile(id);
        // Reset replaces the screen stack with HomeScreen, so Back does not return to this list.
        Ctx.Screens.Reset(new HomeScreen());
    }

    void Remove(string id)
    {
        if (_removing != id) { _removing = id; return; } // first tap asks, the second confirms
        // Taken before the removal, since afterwards the removed id can no longer be compared with
        // the active one.
        var active = id == Ctx.Profiles.Active;
        Ctx.Profiles.Remove(id);
        // Removing the active rider switches to whichever profile Ctx.Profiles reports as active
        // after the removal.
        if (active)
            Ctx.SwitchProfile(Ctx.Profiles.Active);
        _removeMode = false;
        _removing = null;
        Build();
    }

    void Add()
    {
        // A new rider is switched to at once and taken home, like a picked one.
        var id = Ctx.Profiles.Add();
        Ctx.SwitchProfile(id);
        Ctx.Screens.Reset(new HomeScreen());
    }

    public override void Update(float dt)
    {
        UpdateWorld(dt);
        // In remove mode Back only cancels the removal; the return means the menu gets no update
        // in that frame.
        if (Ctx.Input.Pressed(InputAction.Back))
        {
            if (_removeMode) { _removeMode = false; _removing = null; Build(); }
            else Ctx.Screens.Pop();
            return;
        }
        _menu.Update(Ctx);
    }

    public override void DrawUi(UiCanvas ui)
    {
        Shade(ui, 1.2f);
        Title(ui, _removeMode ? "Who leaves?" : "Who's riding?", _removeMode ? "THE RIDER AND EVERYTHING OF THEIRS GO FROM THIS DEVICE" : "EACH RIDER HAS THEIR OWN FTP, RECORDS, BADGES AND TOURNAMENTS");
        float cx = 140, top = 70, w = 200;
        const float rh = 18f;
        // Panel height is rows × 18 plus 22, so three items give a panel 76 high.
        ui.Panel(cx - 16, top - 14, w + 32, (_menu.Items.Count * rh) + 22, 8f);
        _menu.DrawUi(ui, cx + 16, top, w - 16, Ctx.Time, 9f);
        for (var i = 0; i < _riders.Count; i++)
        {
            var (_, profile) = _riders[i];
            // Row i's centre line: top + i × 18 + 5, so the third rider (i = 2) sits at 111.
            var y = top + (i * rh) + 5;
            AvatarDrawing.Avatar(ui, Ctx.Online.Avatars.Texture(Ctx.Graphics, profile.Avatar), cx - 3, y - 7, 14f,
                LiveLevels.Colors[LiveLevels.LevelFor(profile.Ftp)], profile.HasName ? profile.Name : "?");
            var label = profile.HasName ? profile.Name : "NEW RIDER";
            // The label is measured bold for the selected row, so the flag lands 6 units past the
            // end of the name, which starts at cx + 16 like the menu text.
            var width = ui.Measure(label, 9f, i == _menu.Selected ? UiWeight.Bold : UiWeight.SemiBold);
            Flags.Flag(ui, profile.Country, cx + 16 + width + 6, y - 3.5f, 7f);
        }
        // The selected rider's hint reads below the list, where its label has room.
        var hint = _menu.Items[_menu.Selected].Hint;
        if (hint != null)
            ui.Text(ui.Fit(hint, 440f, 6.5f, UiWeight.SemiBold), 240, top + (_menu.Items.Count * rh) + 16, 6.5f,
                UiColors.TextDim, UiWeight.SemiBold, UiAlign.Center);
        // Touch devices get an empty key hint.
        Hint(ui, Ctx.TouchFirst ? "" : "↑↓ CHOOSE   ENTER RIDE   ESC BACK");
    }
}
