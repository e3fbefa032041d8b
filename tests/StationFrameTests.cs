/*
 * Drives a landed station frame by frame through the test host. The tests check the timing and
 * rules of server-side station events and the fades of the ambient soundtrack. They also check
 * which decorations animate near the player and that the service labels count down after their
 * buttons are pressed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

namespace PlatformZero.Tests;

public class StationFrameTests {
    /// <summary>One-second frames; the station events (train 4, blackout 3, attendant 7) they bring, by time.</summary>
    static List<(float at, int kind)> Events(float seconds) {
        var fired = new List<(float, int)>();
        for (int t = 0; t < seconds; t++) {
            int mark = Host.Mark(); Frame.Step(1);
            // Each one-second step's log is scanned for event kinds 3, 4 and 7, stamped with
            // Time.time after the step.
            foreach (Match m in Regex.Matches(Host.Since(mark), @"Station event applied: kind=([347]);")) fired.Add((Time.time, int.Parse(m.Groups[1].Value)));
        }
        return fired;
    }

    static void Inside(World world, Vector3 at) { world.Player.transform.position = at; world.Player.isInsideFactory = true; }

    [Fact]
    public void ServerRollsTrainBlackoutOrAttendantWhileSomeoneIsInside() {
        // The build time is recorded so the first event's delay can be measured from it.
        var world = new World(); var station = world.Land(); float built = Time.time;
        Inside(world, station.MainArrival);
        var fired = Events(800);
        Assert.True(fired.Count >= 8);
        // The first event arrives 45 to 70 seconds after building, later ones 65 to 100 seconds
        // apart, and the same kind never fires twice in a row.
        Assert.InRange(fired[0].at - built, 44.9f, 70);
        for (int i = 1; i < fired.Count; i++) {
            Assert.InRange(fired[i].at - fired[i - 1].at, 65, 100);
            Assert.NotEqual(fired[i - 1].kind, fired[i].kind);
        }
    }

    [Fact]
    public void EventsWaitForALivingPlayerInsideAndComeOnlyFromTheServer() {
        var world = new World(); var station = world.Land();
        // With nobody inside, 75 seconds pass with no event.
        Assert.Empty(Events(75));
        Inside(world, station.MainArrival);
        world.Be(1);
        // No event arrives after world.Be(1), nor for a dead player; with Be(0) and a living
        // player inside, exactly one arrives within six seconds.
        Assert.Empty(Events(10));
        world.Be(0); world.Player.isPlayerDead = true;
        Assert.Empty(Events(10));
        world.Player.isPlayerDead = false;
        Assert.Single(Events(6));
    }

    [Fact]
    public void SoundtrackFadesTowardTheSettingInsideAfterTakeOff() {
        var world = new World(); var station = world.Land();
        var music = Object.FindObjectsOfType<AudioSource>().Single(a => a.name == "Station ambient soundtrack");
        float full = Plugin.Instance.AmbientVolume.Value;
        // The clip lasts 48 seconds and loops.
        Assert.Equal(48, music.clip.length);
        Assert.True(music.loop);
        Inside(world, station.MainArrival); world.Ship.inShipPhase = true;
        Host.Frames(1);
        // Inside but still in the ship phase, the music is silent.
        Assert.Equal(0, music.volume);
        world.Ship.inShipPhase = false;
        Host.Frames(1);
        // After take-off, the volume climbs from 0.08, half the default 0.16, after one second to
        // full after three.
        Assert.Equal(.08f, music.volume, 3);
        Host.Frames(2);
        Assert.Equal(full, music.volume, 3);
        // Moving 1000 units along x from the origin cuts the volume to 30% of full.
        world.Player.transform.position = Station.Origin + new Vector3(1000, .2f, 24);
        Host.Frames(2);
        Assert.Equal(full * .3f, music.volume, 3);
        world.Player.isInsideFactory = false;
        Host.Frames(1);
        // Leaving the factory silences the music within one second.
        Assert.Equal(0, music.volume);
    }

    [Fact]
    public void NearbyDecorationsMoveDistantOnesRestAndLabelsCountDown() {
        var world = new World(); var station = world.Land();
        // The private decoration list is read via Traverse to record each part's rest position and
        // rotation.
        var rest = Traverse.Create(station).Field<IList>("movingDecorations").Value.Cast<object>().Select(d => Traverse.Create(d))
            .Select(d => (part: d.Field<Transform>("Transform").Value, at: d.Field<Vector3>("Position").Value, turn: d.Field<Quaternion>("Rotation").Value)).ToList();
        world.Player.transform.position = rest[0].at;
        Host.Frames(.2f);
        // Parts within 60 units of the player must have moved, and farther ones must still sit at
        // rest.
        var near = rest.ToLookup(d => Vector3.Distance(d.at, rest[0].at) <= 60);
        Assert.NotEmpty(near[true]); Assert.NotEmpty(near[false]);
        Assert.All(near[true], d => Assert.False(d.part.position == d.at && d.part.rotation.Equals(d.turn)));
        Assert.All(near[false], d => Assert.True(d.part.position == d.at && d.part.rotation.Equals(d.turn)));

        world.Press("Return Service callbox");
        var at = world.Press("Inspection request button").transform.position;
        var labels = new[] { Act.Callbox, Act.Sign("ATTENDANT READY", at), Act.Sign("INSPECTION / AUTOMATIC RETURN IN 12s", at) };
        // Parses the number of seconds before "s" in a label.
        int Seconds(TextMeshPro label) => int.Parse(Regex.Match(label.text, @"(\d+)s\b").Groups[1].Value);
        Host.Frames(2);
        Assert.StartsWith("AUTOMATIC RETURN IN ", labels[2].text);
        var before = labels.Select(Seconds).ToArray();
        Host.Frames(10);
        // Over ten seconds, every countdown falls by between 8 and 12.
        Assert.All(labels.Select((l, i) => before[i] - Seconds(l)), passed => Assert.InRange(passed, 8, 12));
    }
}
